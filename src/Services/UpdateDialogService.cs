/*
 * Presents the outcome of an update check, choosing between a dedicated modal window and a plain
 * information message. Results that report an available update or an error get the window with its
 * own view model. Every other result becomes a localized status text from ResolveStatusMessage,
 * shown through the dialog service under a localized title.
 */
using System;
using FontWerk.Models;
using FontWerk.ViewModels;
using FontWerk.Views;

namespace FontWerk.Services;

/// <summary>Shows update results in the native FontWerk WPF window.</summary>
public sealed class UpdateDialogService : IUpdateDialogService
{
    private readonly ILocalizationService _localizationService;
    private readonly IDialogService _dialogService;

    public UpdateDialogService(
        ILocalizationService localizationService,
        IDialogService dialogService)
    {
        // Checked here so a missing dependency fails at construction rather than at the first
        // update check.
        ArgumentNullException.ThrowIfNull(localizationService);
        ArgumentNullException.ThrowIfNull(dialogService);

        _localizationService = localizationService;
        _dialogService = dialogService;
    }

    public void ShowUpdateCheckResult(UpdateCheckResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        if (result.IsUpdateAvailable || result.IsError)
        {
            UpdateAvailableViewModel viewModel = new(result, _localizationService);

            // The owner is the running application's main window when one exists; otherwise it
            // stays null and the dialog opens unowned. ShowDialog blocks until the window closes,
            // and its result is discarded.
            UpdateAvailableWindow window = new(viewModel)
            {
                Owner = System.Windows.Application.Current?.MainWindow
            };

            _ = window.ShowDialog();
            return;
        }

        _dialogService.ShowInformation(
            _localizationService.GetString("Update.MessageBoxTitle", "FontWerk update"),
            ResolveStatusMessage(result.Status));
    }

    private string ResolveStatusMessage(UpdateCheckStatus status)
    {
        // Unrecognized status values fall through to the unknown-status key instead of throwing.
        string resourceKey = status switch
        {
            UpdateCheckStatus.Disabled => "Update.Status.Disabled",
            UpdateCheckStatus.DelegatedToStore => "Update.Status.DelegatedToStore",
            UpdateCheckStatus.DelegatedToEnterprise => "Update.Status.DelegatedToEnterprise",
            UpdateCheckStatus.NoManifestConfigured => "Update.Status.NoManifestConfigured",
            UpdateCheckStatus.UpToDate => "Update.Status.UpToDate",
            UpdateCheckStatus.InvalidManifest => "Update.Status.InvalidManifest",
            UpdateCheckStatus.InvalidCurrentVersion => "Update.Status.InvalidCurrentVersion",
            UpdateCheckStatus.Failed => "Update.Status.Failed",
            _ => "Update.Status.Unknown"
        };

        return _localizationService.GetString(resourceKey, string.Empty);
    }
}
