/*
 * Declares every modal interaction as a plain method, so callers get answers back as return values
 * instead of handling windows themselves.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface IDialogService
{
    void ShowSettingsDialog();

    void ShowAboutDialog();

    void ShowSpecimenSheetPreview(SpecimenSheetSnapshot snapshot);

    void ShowProjectSheetPreview(ProjectSheetSnapshot snapshot);

    /// <summary>
    /// Returns a nullable name, so callers must handle null as a separate case from any string.
    /// </summary>
    string? ShowFolderNameDialog(
        string title,
        string prompt,
        string initialName);

    FolderColorDialogResult? ShowFolderColorDialog(
        string title,
        string? currentColorHex);

    /// <summary>
    /// The current metadata goes in as the same type that comes back, so one value carries both the
    /// starting state and the answer.
    /// </summary>
    FolderMetadataDialogResult? ShowFolderMetadataDialog(
        string title,
        FolderMetadataDialogResult currentMetadata);

    string? ShowSelectFolderDialog(string title);

    string? ShowSaveFileDialog(
        string title,
        string filter,
        string defaultFileName,
        string defaultExtension);

    /// <summary>
    /// Displays modal progress while an activation/deactivation batch runs in the
    /// background. The operation receives IProgress and can be awaited as regular
    /// application logic.
    /// </summary>
    Task<T> ShowFontActivationProgressAsync<T>(
        string title,
        string message,
        Func<IProgress<FontActivationBatchProgress>, Task<T>> operation);

    /// <summary>
    /// Gives a true or false answer, while the two message methods below return nothing.
    /// </summary>
    bool ShowConfirmation(string title, string message);

    void ShowError(string title, string message);

    void ShowInformation(string title, string message);
}
