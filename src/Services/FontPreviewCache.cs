/*
 * Copies font files from external folders into a per-user temporary cache so previews load a
 * private copy, and prunes that cache. GetPreviewFilePath puts each source file in a subfolder
 * named after its identity, copies it only when needed, and returns the cached path or null.
 * TryCleanStaleCache works on its own and can run at any time, and it logs failures instead of
 * throwing them.
 */
using System;
using System.IO;
using FontWerk.Models;

namespace FontWerk.Services;

/// <summary>
/// Stages external font files referenced by the preview in a stable
/// per-user cache. Each source file keeps a stable cache folder derived
/// from its hash (or its size and write time) so repeated previews reuse
/// the already copied font.
/// </summary>
internal static class FontPreviewCache
{
    private static readonly string CacheRoot = Path.Combine(
        Path.GetTempPath(),
        "Velnetor Studio",
        "FontWerk",
        "PreviewCache");

    public static string? GetPreviewFilePath(FontFileInfo font)
    {
        // Only fonts from external folders are cached. Other sources, blank paths and missing
        // files get null without any disk work.
        if (font.SourceKind != FontSourceKind.ExternalFolder
            || string.IsNullOrWhiteSpace(font.FilePath)
            || !File.Exists(font.FilePath))
        {
            return null;
        }

        try
        {
            Directory.CreateDirectory(CacheRoot);

            var info = new FileInfo(font.FilePath);
            // The identity is the first 16 characters of the hash when one is known. Otherwise it
            // is the hex length and the hex UTC write ticks, so a 1,024-byte file with no hash
            // lands in a folder whose name starts with "400_".
            var identity = !string.IsNullOrWhiteSpace(font.Sha256Hash)
                ? font.Sha256Hash[..Math.Min(16, font.Sha256Hash.Length)]
                : $"{info.Length:x}_{info.LastWriteTimeUtc.Ticks:x}";
            var cacheDirectory = Path.Combine(CacheRoot, identity);
            Directory.CreateDirectory(cacheDirectory);

            var fileName = SanitizeFileName(Path.GetFileName(font.FilePath));
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = "font" + Path.GetExtension(font.FilePath);
            }

            var cachedFilePath = Path.Combine(cacheDirectory, fileName);
            // An existing copy is reused when its length equals the source's. A missing copy or
            // any difference in length causes an overwrite.
            if (!File.Exists(cachedFilePath)
                || new FileInfo(cachedFilePath).Length != info.Length)
            {
                File.Copy(font.FilePath, cachedFilePath, overwrite: true);
            }

            return cachedFilePath;
        }
        catch (Exception exception)
        {
            // A failure while creating folders or copying is logged and becomes null rather than
            // an exception.
            ApplicationLog.Warning(
                $"Preview font cache could not be prepared for '{font.FilePath}'.",
                exception);

            return null;
        }
    }

    /// <summary>
    /// Replaces each character the platform forbids in file names with an underscore, making one
    /// pass per invalid character.
    /// </summary>
    private static string SanitizeFileName(string fileName)
    {
        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            fileName = fileName.Replace(invalid, '_');
        }

        return fileName;
    }

    /// <summary>
    /// Best-effort cleanup of cache entries that have not been touched for
    /// a week. Never throws.
    /// </summary>
    public static void TryCleanStaleCache()
    {
        try
        {
            if (!Directory.Exists(CacheRoot))
            {
                return;
            }

            // Only the top level of the cache root is examined, and each file or subfolder whose
            // last write is more than seven days old is removed; a folder goes with all its
            // contents.
            var threshold = DateTime.UtcNow.AddDays(-7);

            foreach (var filePath in Directory.EnumerateFiles(CacheRoot))
            {
                try
                {
                    var info = new FileInfo(filePath);
                    if (info.LastWriteTimeUtc < threshold)
                    {
                        info.Delete();
                    }
                }
                catch (Exception exception)
                {
                    ApplicationLog.Warning(
                        $"Stale preview cache file could not be deleted: {filePath}",
                        exception);
                }
            }

            foreach (var directoryPath in Directory.EnumerateDirectories(CacheRoot))
            {
                try
                {
                    var info = new DirectoryInfo(directoryPath);
                    if (info.LastWriteTimeUtc < threshold)
                    {
                        info.Delete(recursive: true);
                    }
                }
                catch (Exception exception)
                {
                    ApplicationLog.Warning(
                        $"Stale preview cache directory could not be deleted: {directoryPath}",
                        exception);
                }
            }
        }
        catch (Exception exception)
        {
            ApplicationLog.Warning("Preview cache cleanup failed.", exception);
        }
    }
}
