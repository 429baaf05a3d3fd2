/*
 * Opens every modal window the app uses, gives each an owner, and turns each window's nullable
 * dialog result into a return value. Settings and About windows come from the service provider;
 * previews, prompts and message boxes are built with their arguments. Each prompt returns its
 * value only when the dialog result is true, and null when it was cancelled or closed. The
 * progress method differs: it runs an async operation while its window is open and hands back that
 * operation's task.
 */
using FontWerk.Models;
using FontWerk.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System.Windows;

namespace FontWerk.Services;

/// <summary>
/// Central WPF dialog implementation used by view models that need modal interaction.
/// </summary>
/// <remarks>
/// The service resolves a reasonable owner from the active window stack and keeps
/// specific dialog types encapsulated behind the abstraction.
/// </remarks>
public sealed class DialogService : IDialogService
{
    /// <summary>
    /// Supplies the Settings and About windows and the project-sheet output service each time they
    /// are requested.
    /// </summary>
    private readonly IServiceProvider serviceProvider;
    private readonly ILocalizationService localizationService;

    /// <summary>
    /// Initializes a new instance of the <see cref="DialogService"/> class.
    /// </summary>
    /// <param name="serviceProvider">The application service provider used to resolve dialog windows.</param>
    /// <param name="localizationService">The localization provider used for standard dialog actions.</param>
    public DialogService(IServiceProvider serviceProvider, ILocalizationService localizationService)
    {
        this.serviceProvider = serviceProvider;
        this.localizationService = localizationService;
    }

    /// <summary>
    /// Shows the settings dialog as a modal window.
    /// </summary>
    public void ShowSettingsDialog()
    {
        // A new window is resolved on each call, so any state it holds depends on how
        // SettingsWindow is registered with the container.
        SettingsWindow dialog = serviceProvider.GetRequiredService<SettingsWindow>();
        dialog.Owner = ResolveOwner();
        _ = dialog.ShowDialog();
    }

    /// <summary>
    /// Shows the application about dialog as a modal window.
    /// </summary>
    public void ShowAboutDialog()
    {
        AboutDialog aboutDialog = serviceProvider.GetRequiredService<AboutDialog>();
        aboutDialog.Owner = ResolveOwner();
        _ = aboutDialog.ShowDialog();
    }

    /// <summary>
    /// Shows a modal specimen-sheet preview for the supplied snapshot.
    /// </summary>
    public void ShowSpecimenSheetPreview(SpecimenSheetSnapshot snapshot)
    {
        // Built directly rather than resolved, because each preview needs the snapshot passed to
        // its constructor.
        SpecimenSheetPreviewWindow previewWindow = new(snapshot)
        {
            Owner = ResolveOwner()
        };

        _ = previewWindow.ShowDialog();
    }

    /// <summary>
    /// Shows a modal project-sheet preview for the supplied snapshot.
    /// </summary>
    public void ShowProjectSheetPreview(ProjectSheetSnapshot snapshot)
    {
        // Passes this service and the localization service into the preview, so the preview works
        // with the same dialog and string providers as the rest of the app.
        ProjectSheetPreviewWindow previewWindow = new(
            snapshot,
            serviceProvider.GetRequiredService<IProjectSheetOutputService>(),
            this,
            localizationService)
        {
            Owner = ResolveOwner()
        };

        _ = previewWindow.ShowDialog();
    }

    /// <summary>
    /// Shows a modal folder-name prompt.
    /// </summary>
    public string? ShowFolderNameDialog(string title, string prompt, string initialName)
    {
        FolderNameDialog dialog = new(title, prompt, initialName)
        {
            Owner = ResolveOwner()
        };

        // ShowDialog returns a nullable bool, so both false and null (window closed) produce null
        // here.
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }

    /// <summary>
    /// Returns a result object rather than a bare string, so a null return always means the user
    /// cancelled.
    /// </summary>
    public FolderColorDialogResult? ShowFolderColorDialog(string title, string? currentColorHex)
    {
        FolderColorDialog dialog = new(title, currentColorHex)
        {
            Owner = ResolveOwner()
        };

        return dialog.ShowDialog() == true
            ? new FolderColorDialogResult(dialog.SelectedColorHex)
            : null;
    }

    public FolderMetadataDialogResult? ShowFolderMetadataDialog(string title, FolderMetadataDialogResult currentMetadata)
    {
        FolderMetadataDialog dialog = new(title, currentMetadata)
        {
            Owner = ResolveOwner()
        };

        // The result's constructor trims all four fields, so leading and trailing whitespace typed
        // in the dialog is dropped.
        return dialog.ShowDialog() == true
            ? new FolderMetadataDialogResult(dialog.ProjectName, dialog.CustomerName, dialog.Languages, dialog.Notes)
            : null;
    }

    /// <summary>
    /// Shows a folder picker dialog.
    /// </summary>
    public string? ShowSelectFolderDialog(string title)
    {
        // Multiselect is off, so FolderName holds exactly one chosen path.
        OpenFolderDialog dialog = new()
        {
            Title = title,
            Multiselect = false
        };

        return dialog.ShowDialog(ResolveOwner()) == true ? dialog.FolderName : null;
    }

    /// <summary>
    /// Shows a standard Save File dialog.
    /// </summary>
    public string? ShowSaveFileDialog(string title, string filter, string defaultFileName, string defaultExtension)
    {
        // AddExtension appends DefaultExt when the typed name has none, and OverwritePrompt asks
        // before an existing file is replaced.
        SaveFileDialog dialog = new()
        {
            Title = title,
            Filter = filter,
            FileName = defaultFileName,
            DefaultExt = defaultExtension,
            AddExtension = true,
            OverwritePrompt = true
        };

        return dialog.ShowDialog(ResolveOwner()) == true ? dialog.FileName : null;
    }

    /// <summary>
    /// Shows a modal progress window while a font activation batch is running.
    /// </summary>
    public Task<T> ShowFontActivationProgressAsync<T>(
        string title,
        string message,
        Func<IProgress<FontActivationBatchProgress>, Task<T>> operation)
    {
        ArgumentNullException.ThrowIfNull(operation);

        // The progress window needs a visible owner; if none exists, the operation runs without
        // any window.
        Window? owner = ResolveOwner();
        if (owner is null || !owner.IsVisible)
        {
            // The progress reports go to a handler that discards them, and the operation's own
            // task is returned unchanged.
            return operation(new Progress<FontActivationBatchProgress>(static _ => { }));
        }

        FontActivationProgressDialog dialog = new(title, message)
        {
            Owner = owner
        };

        // RunContinuationsAsynchronously stops code awaiting the returned task from running inline
        // inside TrySetResult, that is, inside the Loaded handler.
        TaskCompletionSource<T> completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
        // The operation starts only once the window has loaded, so the window is on screen before
        // any progress arrives.
        dialog.Loaded += async (_, _) =>
        {
            // Yield first so the window can render even when there are no fonts
            // and the batch would otherwise complete synchronously.
            await Task.Yield();

            // Created on the UI thread inside Loaded, so Progress captures that thread's
            // synchronization context and UpdateProgress runs there, even when the operation
            // reports from a worker thread.
            Progress<FontActivationBatchProgress> progress = new(dialog.UpdateProgress);
            try
            {
                T result = await operation(progress);
                completion.TrySetResult(result);
            }
            catch (Exception exception)
            {
                // This handler is an async void lambda, so an exception leaving it would surface
                // on the dispatcher; catching it sends the failure to the caller through the
                // returned task.
                completion.TrySetException(exception);
            }
            finally
            {
                // Runs on success and on failure alike, so the dialog is always told that the
                // operation has ended.
                dialog.Complete();
            }
        };

        // ShowDialog blocks in a nested message loop while the Loaded handler drives the
        // operation, so the task is returned only after the window closes.
        _ = dialog.ShowDialog();
        return completion.Task;
    }

    /// <summary>
    /// Shows a localized confirmation dialog.
    /// </summary>
    public bool ShowConfirmation(string title, string message)
    {
        MessageDialog dialog = CreateMessageDialog(
            title,
            message,
            MessageDialogKind.Warning,
            localizationService.GetString("Common.Yes", "Yes"),
            localizationService.GetString("Common.No", "No"),
            primaryIsDefault: false);

        // Only an explicit true counts as confirmation; No, or closing the window, gives false.
        return dialog.ShowDialog() == true;
    }

    /// <summary>
    /// Shows a localized error dialog.
    /// </summary>
    public void ShowError(string title, string message)
    {
        MessageDialog dialog = CreateMessageDialog(title, message, MessageDialogKind.Error, localizationService.GetString("Common.Ok", "OK"));
        _ = dialog.ShowDialog();
    }

    /// <summary>
    /// Shows a localized information dialog.
    /// </summary>
    public void ShowInformation(string title, string message)
    {
        MessageDialog dialog = CreateMessageDialog(title, message, MessageDialogKind.Information, localizationService.GetString("Common.Ok", "OK"));
        _ = dialog.ShowDialog();
    }

    /// <summary>
    /// Gives every message box the owner that ResolveOwner finds when the box is built.
    /// </summary>
    private static MessageDialog CreateMessageDialog(
        string title,
        string message,
        MessageDialogKind kind,
        string primaryButtonText,
        string? secondaryButtonText = null,
        bool primaryIsDefault = true)
    {
        return new MessageDialog(title, message, kind, primaryButtonText, secondaryButtonText, primaryIsDefault)
        {
            Owner = ResolveOwner()
        };
    }

    private static Window? ResolveOwner()
    {
        // Returns null when there is no WPF application object, and the window is then shown
        // without an owner.
        Application? app = Application.Current;
        if (app is null)
        {
            return null;
        }

        // Prefer whichever window currently has focus; fall back to MainWindow.
        return app.Windows.OfType<Window>().FirstOrDefault(static window => window.IsActive)
               ?? app.MainWindow;
    }
}

/// <summary>
/// Holds the colour the dialog returned; a null result from the service means the user cancelled,
/// not that no colour was chosen.
/// </summary>
public sealed record FolderColorDialogResult(string? ColorHex);

/// <summary>
/// Serves both as the values fed into the metadata dialog and as what it returns; every field is
/// trimmed on construction.
/// </summary>
public sealed class FolderMetadataDialogResult
{
    public FolderMetadataDialogResult(string projectName, string customerName, string languages, string notes)
    {
        ProjectName = projectName.Trim();
        CustomerName = customerName.Trim();
        Languages = languages.Trim();
        Notes = notes.Trim();
    }

    public string ProjectName { get; }
    public string CustomerName { get; }
    public string Languages { get; }
    public string Notes { get; }
}
