/*
 * Hosts the settings view model and drives its async commands from window events. Loading runs
 * InitializeCommand, Save runs SaveCommand and then closes with a true dialog result, and every
 * close asks the view model to restore the appearance preview.
 */
using System.ComponentModel;
using System.Windows;
using FontWerk.ViewModels;

namespace FontWerk.Views;

/// <summary>
/// Hosts application settings.
/// </summary>
public partial class SettingsWindow : Window
{
    /// <summary>
    /// Initializes a new settings window.
    /// </summary>
    public SettingsWindow(SettingsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel viewModel && viewModel.InitializeCommand.CanExecute(null))
        {
            await viewModel.InitializeCommand.ExecuteAsync(null);
        }
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        if (DataContext is SettingsViewModel viewModel)
        {
            // Closing fires for the Save button, the Close button, Escape and the title bar alike,
            // so this restore also runs after a save.
            viewModel.RestoreAppearancePreview();
        }
    }

    private async void OnSaveClicked(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel viewModel && viewModel.SaveCommand.CanExecute(null))
        {
            await viewModel.SaveCommand.ExecuteAsync(null);
            // Set after the await, and only when SaveCommand was allowed to run.
            DialogResult = true;
            Close();
        }
    }

    private void OnCloseClicked(object sender, RoutedEventArgs e) => Close();
}
