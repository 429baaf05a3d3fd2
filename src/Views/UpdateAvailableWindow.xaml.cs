/*
 * Shows an available update and opens its release notes or download address with the shell. Both
 * addresses are read from the Update of the view model bound in the constructor.
 */
using System;
using System.Diagnostics;
using System.Windows;
using FontWerk.Services;
using FontWerk.ViewModels;

namespace FontWerk.Views;

/// <summary>
/// Displays detailed information about an available update.
/// </summary>
public partial class UpdateAvailableWindow : Window
{
    /// <summary>
    /// Initializes the update information window.
    /// </summary>
    public UpdateAvailableWindow(UpdateAvailableViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);

        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// The cast assumes DataContext still holds the view model set in the constructor.
    /// </summary>
    private UpdateAvailableViewModel ViewModel => (UpdateAvailableViewModel)DataContext;

    private void OpenReleaseNotes_Click(object sender, RoutedEventArgs e)
        => OpenUrl(ViewModel.Update.ReleaseNotesUrl);

    private void OpenDownload_Click(object sender, RoutedEventArgs e)
        => OpenUrl(ViewModel.Update.DownloadUrl);

    private static void OpenUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        // Only absolute http or https addresses are opened. A relative path or another scheme such
        // as file is ignored without any message.
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) ||
            (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
        {
            return;
        }

        try
        {
            // UseShellExecute hands the address to the Windows shell, which opens it with the
            // handler registered for its scheme.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception exception)
        {
            // Failures are only logged, so the user sees nothing when the link cannot be opened.
            ApplicationLog.Error($"Could not open update URL '{url}'.", exception);
        }
    }
}
