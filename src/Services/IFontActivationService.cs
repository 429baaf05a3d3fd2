/*
 * Contract for turning font files on and off, offered as blocking single-file calls and as
 * cancellable async calls for one file or a batch. Batch calls report progress through IProgress
 * and return a list of per-file results. The service also exposes which paths it counts as active
 * and whether a command is running, and WaitForIdleAsync lets callers wait until running commands
 * end.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface IFontActivationService
{
    /// <summary>
    /// Holds file paths, the same strings that the activate and deactivate methods take.
    /// </summary>
    IReadOnlyCollection<string> ActiveFontPaths { get; }

    bool IsOperationInProgress { get; }

    /// <summary>
    /// Waits until running font commands are finished.
    /// </summary>
    Task WaitForIdleAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous command. Prefer ActivateFontAsync for responsive UI.
    /// </summary>
    FontActivationResult ActivateFont(string filePath);

    Task<FontActivationResult> ActivateFontAsync(
        string filePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Activates several font files and reports aggregated operation progress.
    /// </summary>
    Task<IReadOnlyList<FontActivationResult>> ActivateFontsAsync(
        IEnumerable<string> filePaths,
        IProgress<FontActivationBatchProgress>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous command. Prefer DeactivateFontAsync for responsive UI.
    /// </summary>
    FontActivationResult DeactivateFont(string filePath);

    Task<FontActivationResult> DeactivateFontAsync(
        string filePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deactivates several font files and reports aggregated operation progress.
    /// </summary>
    Task<IReadOnlyList<FontActivationResult>> DeactivateFontsAsync(
        IEnumerable<string> filePaths,
        IProgress<FontActivationBatchProgress>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no paths and works on the fonts the service itself tracks.
    /// </summary>
    IReadOnlyList<FontActivationResult> DeactivateTrackedFonts();

    Task<IReadOnlyList<FontActivationResult>> DeactivateTrackedFontsAsync(
        IProgress<FontActivationBatchProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
