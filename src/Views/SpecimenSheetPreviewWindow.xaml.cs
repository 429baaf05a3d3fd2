/*
 * Shows a specimen sheet snapshot one page at a time and offers no output actions. _pageIndex is
 * the only mutable state: the previous and next handlers move it by one, and UpdateCurrentPage
 * rebinds the page control, the position label and both buttons from it.
 */
using System;
using System.Windows;
using FontWerk.Models;

namespace FontWerk.Views;

/// <summary>
/// Displays and operates the generated specimen sheet preview.
/// </summary>
public partial class SpecimenSheetPreviewWindow : Window
{
    private readonly SpecimenSheetSnapshot _snapshot;
    /// <summary>
    /// Zero-based position in _snapshot.Pages, kept within 0 to Count - 1 by the clamp in
    /// UpdateCurrentPage.
    /// </summary>
    private int _pageIndex;

    /// <summary>
    /// Initializes a new specimen sheet preview.
    /// </summary>
    public SpecimenSheetPreviewWindow(SpecimenSheetSnapshot snapshot)
    {
        _snapshot = snapshot;

        InitializeComponent();
        DataContext = snapshot;
        // Runs after InitializeComponent because it writes to named controls. It shows the first
        // page.
        UpdateCurrentPage();
    }

    private void OnPreviousPageClicked(object sender, RoutedEventArgs e)
    {
        if (_pageIndex <= 0)
        {
            return;
        }

        _pageIndex--;
        UpdateCurrentPage();
    }

    private void OnNextPageClicked(object sender, RoutedEventArgs e)
    {
        // With 0 pages Count - 1 is -1, so this guard returns for every click.
        if (_pageIndex >= _snapshot.Pages.Count - 1)
        {
            return;
        }

        _pageIndex++;
        UpdateCurrentPage();
    }

    private void UpdateCurrentPage()
    {
        // An empty snapshot shows "0 / 0" with both buttons disabled rather than indexing an empty
        // list.
        if (_snapshot.Pages.Count == 0)
        {
            PageView.DataContext = null;
            PagePositionTextBlock.Text = "0 / 0";
            PreviousPageButton.IsEnabled = false;
            NextPageButton.IsEnabled = false;
            return;
        }

        _pageIndex = Math.Clamp(_pageIndex, 0, _snapshot.Pages.Count - 1);
        PageView.DataContext = _snapshot.Pages[_pageIndex];
        PagePositionTextBlock.Text = $"{_pageIndex + 1} / {_snapshot.Pages.Count}";
        PreviousPageButton.IsEnabled = _pageIndex > 0;
        NextPageButton.IsEnabled = _pageIndex < _snapshot.Pages.Count - 1;
    }

    private void OnCloseClicked(object sender, RoutedEventArgs e) => Close();
}
