/*
 * Shows a confirmation, error or information message with a plain symbol for its kind. The primary
 * button closes with a true dialog result; the secondary button, hidden when it has no text, and
 * the title bar's close give false or null. Whether Enter presses the primary button is set by the
 * caller, so confirmations can leave it off.
 */
using System.Windows;
using FontWerk.Models;

namespace FontWerk.Views;

public partial class MessageDialog : Window
{
    public MessageDialog(
        string title,
        string message,
        MessageDialogKind kind,
        string primaryButtonText,
        string? secondaryButtonText,
        bool primaryIsDefault)
    {
        InitializeComponent();
        Title = title;
        MessageTextBlock.Text = message;
        SymbolTextBlock.Text = kind switch
        {
            MessageDialogKind.Warning => "⚠",
            MessageDialogKind.Error => "⛔",
            _ => "ℹ"
        };
        PrimaryButton.Content = primaryButtonText;
        PrimaryButton.IsDefault = primaryIsDefault;

        SecondaryButton.Content = secondaryButtonText;
        SecondaryButton.Visibility = secondaryButtonText is null ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnPrimaryClicked(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void OnSecondaryClicked(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
