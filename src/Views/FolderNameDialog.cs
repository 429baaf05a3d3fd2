/*
 * Asks for a folder name. FolderName holds the trimmed box text after every edit, and OK is
 * enabled only while the box holds non-whitespace text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FontWerk.Views;

public partial class FolderNameDialog : Window
{
    public FolderNameDialog(string title, string prompt, string initialName)
    {
        InitializeComponent();
        Title = title;
        PromptTextBlock.Text = prompt;
        NameTextBox.Text = initialName;
        // Seeds FolderName from the initial text so it matches the box before any edit.
        FolderName = initialName.Trim();
    }

    public string FolderName { get; private set; } = string.Empty;

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        NameTextBox.Focus();
        NameTextBox.SelectAll();
        UpdateOkButtonState();
    }

    private void OnNameTextChanged(object sender, TextChangedEventArgs e)
    {
        FolderName = NameTextBox.Text.Trim();
        UpdateOkButtonState();
    }

    private void OnOkClicked(object sender, RoutedEventArgs e)
    {
        FolderName = NameTextBox.Text.Trim();
        // The blank check is repeated here so a blank name never closes the dialog with a true
        // result, whatever the button's enabled state.
        if (string.IsNullOrWhiteSpace(FolderName))
        {
            return;
        }

        DialogResult = true;
        Close();
    }

    private void OnCancelClicked(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void UpdateOkButtonState()
    {
        // Guards against this running before the named button is connected.
        if (OkButton is not null)
        {
            OkButton.IsEnabled = !string.IsNullOrWhiteSpace(NameTextBox.Text);
        }
    }
}
