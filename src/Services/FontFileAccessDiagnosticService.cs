/*
 * Reports whether a font file can be opened with no sharing allowed, returning false with a
 * readable message for a blank path, a missing file, or an I/O or permission failure.
 */
using System;
using System.IO;
using FontWerk.Services;

namespace FontWerk.Services;

public sealed class FontFileAccessDiagnosticService : IFontFileAccessDiagnosticService
{
    public bool CanOpenForExclusiveWrite(string filePath, out string? errorMessage)
    {
        errorMessage = null;

        if (string.IsNullOrWhiteSpace(filePath))
        {
            errorMessage = "No file path was provided.";
            return false;
        }

        if (!File.Exists(filePath))
        {
            errorMessage = "The file does not exist.";
            return false;
        }

        try
        {
            // FileShare.None makes the open fail while any other handle is on the file, and
            // disposing the stream releases this check's own handle at once.
            using var stream = new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.ReadWrite,
                FileShare.None);

            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            errorMessage = exception.Message;
            return false;
        }
    }
}
