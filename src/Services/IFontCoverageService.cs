/*
 * Checks one font file against a required set of code points, asynchronously and with
 * cancellation.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface IFontCoverageService
{
    Task<FontCoverageResult> AnalyzeAsync(
        string fontFilePath,
        string coverageSetId,
        IReadOnlyCollection<int> requiredCodePoints,
        CancellationToken cancellationToken = default);
}
