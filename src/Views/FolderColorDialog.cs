/*
 * Lets the user pick a colour label from a fixed grid of buttons, clear it, or cancel. The
 * constructor stores the normalized current colour, the Loaded handler ticks the matching button,
 * and each choice sets DialogResult and closes, leaving the outcome in SelectedColorHex.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FontWerk.Views;

public partial class FolderColorDialog : Window
{
    public FolderColorDialog(string title, string? currentColorHex)
    {
        InitializeComponent();
        Title = title;
        SelectedColorHex = NormalizeColor(currentColorHex);
    }

    public string? SelectedColorHex { get; private set; }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        UpdateSelectionMarks();
    }

    private void OnColorClicked(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is string colorHex)
        {
            SelectedColorHex = NormalizeColor(colorHex);
            // A true result with a colour means a palette pick, while OnClearClicked returns true
            // with null, so callers can tell clearing apart from cancel, which returns false.
            DialogResult = true;
            Close();
        }
    }

    private void OnClearClicked(object sender, RoutedEventArgs e)
    {
        SelectedColorHex = null;
        DialogResult = true;
        Close();
    }

    private void OnCancelClicked(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void UpdateSelectionMarks()
    {
        foreach (var button in ColorPanel.Children.OfType<Button>())
        {
            var colorHex = button.Tag as string;
            button.Content = string.Equals(colorHex, SelectedColorHex, StringComparison.OrdinalIgnoreCase)
                ? "✓"
                : string.Empty;
        }
    }

    /// <summary>
    /// Trims, then accepts only seven characters starting with '#', in upper case: ' #f44336 '
    /// becomes '#F44336', while '#FFF' or blank gives null.
    /// </summary>
    private static string? NormalizeColor(string? colorHex)
    {
        if (string.IsNullOrWhiteSpace(colorHex))
        {
            return null;
        }

        var normalized = colorHex.Trim();
        if (normalized.Length != 7 || normalized[0] != '#')
        {
            return null;
        }

        return normalized.ToUpperInvariant();
    }
}
