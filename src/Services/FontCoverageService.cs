/*
 * Reports, for one font file, which of a set of required Unicode code points have no glyph. The
 * work runs on the thread pool. The set of supported code points is read from the file's cmap
 * table once and cached by full path. The cached set is reused for as long as the file's
 * last-write time and length stay the same. A failed analysis becomes a result that carries an
 * error message, while cancellation propagates as an exception.
 */
using System.IO;
using FontWerk.Models;

namespace FontWerk.Services;

/// <summary>
/// Checks required Unicode glyph support for font files.
/// </summary>
public sealed class FontCoverageService : IFontCoverageService
{
    private readonly object _cacheLock = new();
    /// <summary>
    /// Keys are full paths compared without regard to case, so the same file reached through
    /// differently cased paths shares one entry.
    /// </summary>
    private readonly Dictionary<string, CachedFontCoverage> _cache = new(StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc />
    public Task<FontCoverageResult> AnalyzeAsync(
        string fontFilePath,
        string coverageSetId,
        IReadOnlyCollection<int> requiredCodePoints,
        CancellationToken cancellationToken = default)
    {
        // Passing the token to Task.Run as well means a token that is already cancelled ends the
        // task before Analyze starts.
        return Task.Run(() => Analyze(fontFilePath, coverageSetId, requiredCodePoints, cancellationToken), cancellationToken);
    }

    private FontCoverageResult Analyze(
        string fontFilePath,
        string coverageSetId,
        IReadOnlyCollection<int> requiredCodePoints,
        CancellationToken cancellationToken)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (string.IsNullOrWhiteSpace(fontFilePath) || !File.Exists(fontFilePath))
            {
                return Failed(fontFilePath, coverageSetId, "Die Schriftdatei wurde nicht gefunden.");
            }

            IReadOnlySet<int> supportedCodePoints = GetSupportedCodePoints(fontFilePath);
            // Duplicates are removed and the values sorted, so counts refer to distinct code
            // points and missing glyphs come out in ascending order; for example, required {66,
            // 65, 65} on a font lacking 66 gives RequiredCount 2, SupportedCount 1 and one missing
            // glyph, 66.
            int[] requiredDistinctCodePoints = requiredCodePoints
                .Distinct()
                .OrderBy(static codePoint => codePoint)
                .ToArray();

            List<MissingGlyphInfo> missingGlyphs = new();
            foreach (int codePoint in requiredDistinctCodePoints)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!supportedCodePoints.Contains(codePoint))
                {
                    missingGlyphs.Add(new MissingGlyphInfo
                    {
                        CodePoint = codePoint
                    });
                }
            }

            // An empty required set gives zero counts and no missing glyphs, with no error.
            return new FontCoverageResult
            {
                FontFilePath = fontFilePath,
                CoverageSetId = coverageSetId,
                RequiredCount = requiredDistinctCodePoints.Length,
                SupportedCount = requiredDistinctCodePoints.Length - missingGlyphs.Count,
                MissingGlyphs = missingGlyphs
            };
        }
        catch (OperationCanceledException)
        {
            // Rethrown so the returned task ends as cancelled rather than as a failed coverage
            // result.
            throw;
        }
        catch (Exception exception)
        {
            // Any other failure, such as an unreadable or malformed font, is logged and returned
            // as a result carrying the exception message.
            ApplicationLog.Warning($"Glyph coverage analysis failed for font file: {fontFilePath}", exception);
            return Failed(fontFilePath, coverageSetId, exception.Message);
        }
    }

    private IReadOnlySet<int> GetSupportedCodePoints(string fontFilePath)
    {
        FileInfo fileInfo = new(fontFilePath);
        string cacheKey = fileInfo.FullName;

        lock (_cacheLock)
        {
            // A cached set is reused only while both the timestamp and the size match, so a file
            // changed on disk is parsed again.
            if (_cache.TryGetValue(cacheKey, out CachedFontCoverage? cachedCoverage)
                && cachedCoverage.LastWriteTimeUtc == fileInfo.LastWriteTimeUtc
                && cachedCoverage.Length == fileInfo.Length)
            {
                return cachedCoverage.CodePoints;
            }
        }

        // The file is parsed outside the lock, so concurrent analyses of different fonts do not
        // wait on each other; two calls for the same file may both parse it, and the later store
        // simply replaces the earlier one.
        IReadOnlySet<int> codePoints = OpenTypeCmapReader.ReadSupportedCodePoints(fontFilePath);
        // Copying into a new set keeps the cached set separate from whatever object the reader
        // returned.
        HashSet<int> cachedCodePoints = new(codePoints);
        
        lock (_cacheLock)
        {
            // Stores the timestamp and length read during the cache check, before the file was
            // parsed.
            _cache[cacheKey] = new CachedFontCoverage(
                fileInfo.LastWriteTimeUtc,
                fileInfo.Length,
                cachedCodePoints);
        }

        return cachedCodePoints;
    }

    private sealed record CachedFontCoverage(DateTime LastWriteTimeUtc, long Length, IReadOnlySet<int> CodePoints);

    /// <summary>
    /// Builds a result that carries only the path, the set id and the message, leaving every count
    /// at its default.
    /// </summary>
    private static FontCoverageResult Failed(string fontFilePath, string coverageSetId, string errorMessage)
    {
        return new FontCoverageResult
        {
            FontFilePath = fontFilePath,
            CoverageSetId = coverageSetId,
            ErrorMessage = errorMessage
        };
    }
}
