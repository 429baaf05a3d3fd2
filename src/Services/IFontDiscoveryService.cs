/*
 * Returns font file info in two ways: DiscoverAsync takes extra folders and files, while
 * DiscoverFilesAsync takes only a list of file paths.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface IFontDiscoveryService
{
    Task<IReadOnlyList<FontFileInfo>> DiscoverAsync(
        IEnumerable<string> additionalFolders,
        IEnumerable<string> additionalFiles,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FontFileInfo>> DiscoverFilesAsync(
        IEnumerable<string> filePaths,
        CancellationToken cancellationToken = default);
}
