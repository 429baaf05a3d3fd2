/*
 * Exposes one boolean check, with a message returned through the nullable out parameter.
 */
namespace FontWerk.Services;

/// <summary>
/// Checks whether a font file can be opened with exclusive write access.
/// </summary>
public interface IFontFileAccessDiagnosticService
{
    bool CanOpenForExclusiveWrite(string filePath, out string? errorMessage);
}
