/*
 * Process-wide logger that appends timestamped entries to one file in the log directory and moves
 * that file aside once it grows past a size limit. Each write takes a lock, rotates the file if
 * needed, then appends. Any failure is swallowed, so callers never see logging errors.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace FontWerk.Services;

internal static class ApplicationLog
{
    /// <summary>
    /// The limit is 2 MiB, which is 2,097,152 bytes; the size check runs before each append, so the
    /// file can exceed the limit by one entry.
    /// </summary>
    private const long MaxLogFileBytes = 2 * 1024 * 1024;
    private static readonly object SyncRoot = new();

    public static string LogFilePath => Path.Combine(AppPaths.LogDirectory, "fontwerk.log");

    public static void Info(string message) => Write("INFO", message);

    public static void Warning(string message, Exception? exception = null) =>
        Write("WARN", message, exception);

    public static void Error(string message, Exception? exception = null) =>
        Write("ERROR", message, exception);

    private static void Write(string level, string message, Exception? exception = null)
    {
        try
        {
            lock (SyncRoot)
            {
                RotateIfNeeded();
                StringBuilder builder = new();
                // Round-trip ISO 8601 local time with its offset, formatted with the invariant
                // culture.
                builder.Append(DateTimeOffset.Now.ToString("O", CultureInfo.InvariantCulture));
                builder.Append(" [");
                builder.Append(level);
                builder.Append("] ");
                builder.AppendLine(message);
                if (exception is not null)
                {
                    builder.AppendLine(exception.ToString());
                }

                // Opens and closes the file on every call, so no handle is held between entries.
                File.AppendAllText(LogFilePath, builder.ToString(), Encoding.UTF8);
            }
        }
        catch
        {
            // Logging must not be a reason to interrupt application use.
        }
    }

    private static void RotateIfNeeded()
    {
        try
        {
            string path = LogFilePath;
            if (!File.Exists(path))
            {
                return;
            }

            FileInfo file = new(path);
            if (file.Length <= MaxLogFileBytes)
            {
                return;
            }

            // Archive names have one-second resolution, and the overwrite flag replaces an archive
            // made within the same second.
            string archivedPath = Path.Combine(
                AppPaths.LogDirectory,
                $"fontwerk-{DateTimeOffset.Now:yyyyMMdd-HHmmss}.log");
            File.Move(path, archivedPath, overwrite: true);
        }
        catch
        {
            // A rotation failure should not prevent a later log write attempt.
        }
    }
}
