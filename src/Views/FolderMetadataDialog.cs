/*
 * Edits a folder's project, customer, languages and notes. The constructor copies the passed
 * FolderMetadataDialogResult into the text boxes, and only OK copies the trimmed texts into the
 * properties and closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FontWerk.Services;

namespace FontWerk.Views;

public partial class FolderMetadataDialog : Window
{
    public FolderMetadataDialog(string title, FolderMetadataDialogResult currentMetadata)
    {
        InitializeComponent();
        Title = title;
        ProjectNameTextBox.Text = currentMetadata.ProjectName;
        CustomerNameTextBox.Text = currentMetadata.CustomerName;
        LanguagesTextBox.Text = currentMetadata.Languages;
        NotesTextBox.Text = currentMetadata.Notes;
    }

    public string ProjectName { get; private set; } = string.Empty;

    public string CustomerName { get; private set; } = string.Empty;

    public string Languages { get; private set; } = string.Empty;

    public string Notes { get; private set; } = string.Empty;

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ProjectNameTextBox.Focus();
        ProjectNameTextBox.SelectAll();
    }

    private void OnOkClicked(object sender, RoutedEventArgs e)
    {
        // The properties stay empty strings unless OK runs, so callers should read them only after
        // a true DialogResult. Trimming also strips leading and trailing blank lines from the
        // multi-line notes.
        ProjectName = ProjectNameTextBox.Text.Trim();
        CustomerName = CustomerNameTextBox.Text.Trim();
        Languages = LanguagesTextBox.Text.Trim();
        Notes = NotesTextBox.Text.Trim();
        DialogResult = true;
        Close();
    }

    private void OnCancelClicked(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
