/*
 * Shows a project sheet snapshot one page at a time and lets the user print it or save it as a PDF
 * through the injected output service. _pageIndex is the only mutable state: the previous and next
 * handlers move it by one, then UpdateCurrentPage rebinds the page control, the "n / total" label
 * and both button states from it. Print and export report success in the status line. Any
 * exception they throw goes to the log and an error dialog, so a failed output leaves the window
 * open and usable.
 */
using System;
using System.Windows;
using FontWerk.Models;
using FontWerk.Services;

namespace FontWerk.Views;

/// <summary>
/// Displays and operates the generated project sheet preview.
/// </summary>
public partial class ProjectSheetPreviewWindow : Window
{
    private readonly ProjectSheetSnapshot _snapshot;
    private readonly IProjectSheetOutputService _outputService;
    private readonly IDialogService _dialogService;
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Zero-based index into _snapshot.Pages. It starts at 0 and is clamped on every refresh.
    /// </summary>
    private int _pageIndex;

    /// <summary>
    /// Initializes a new project sheet preview.
    /// </summary>
    public ProjectSheetPreviewWindow(
        ProjectSheetSnapshot snapshot,
        IProjectSheetOutputService outputService,
        IDialogService dialogService,
        ILocalizationService localizationService)
    {
        _snapshot = snapshot;
        _outputService = outputService;
        _dialogService = dialogService;
        _localizationService = localizationService;

        InitializeComponent();
        // The window binds to the whole snapshot, while PageView gets only the current page as its
        // own DataContext in UpdateCurrentPage.
        DataContext = snapshot;
        // Must run after InitializeComponent because it writes to named controls. It shows the
        // first page.
        UpdateCurrentPage();
    }

    private void OnPreviousPageClicked(object sender, RoutedEventArgs e)
    {
        // Keeps the index from going below zero on the first page.
        if (_pageIndex <= 0)
        {
            return;
        }

        _pageIndex--;
        UpdateCurrentPage();
    }

    private void OnNextPageClicked(object sender, RoutedEventArgs e)
    {
        // With 3 pages the last index is 2, so a click at index 2 returns here. With 0 pages Count
        // - 1 is -1, so every click returns.
        if (_pageIndex >= _snapshot.Pages.Count - 1)
        {
            return;
        }

        _pageIndex++;
        UpdateCurrentPage();
    }

    private void UpdateCurrentPage()
    {
        // An empty snapshot shows "0 / 0" and disables both buttons instead of indexing into an
        // empty list.
        if (_snapshot.Pages.Count == 0)
        {
            PageView.DataContext = null;
            PagePositionTextBlock.Text = "0 / 0";
            PreviousPageButton.IsEnabled = false;
            NextPageButton.IsEnabled = false;
            return;
        }

        // Pulls an out-of-range index back into the list. For example, index 5 with 3 pages
        // becomes 2.
        _pageIndex = Math.Clamp(_pageIndex, 0, _snapshot.Pages.Count - 1);
        PageView.DataContext = _snapshot.Pages[_pageIndex];
        // Shown one-based, so index 0 of 4 pages reads "1 / 4".
        PagePositionTextBlock.Text = $"{_pageIndex + 1} / {_snapshot.Pages.Count}";
        PreviousPageButton.IsEnabled = _pageIndex > 0;
        NextPageButton.IsEnabled = _pageIndex < _snapshot.Pages.Count - 1;
    }

    private void OnPrintClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // A false result is reported as a cancellation, not as an error.
            bool printed = _outputService.Print(_snapshot);
            StatusTextBlock.Text = printed
                ? _localizationService.GetString("Status.ProjectSheetPrinted", "Projektblatt wurde an den Drucker übergeben.")
                : _localizationService.GetString("Status.ProjectSheetPrintCanceled", "Drucken des Projektblatts wurde abgebrochen.");
        }
        catch (Exception exception)
        {
            ApplicationLog.Error("Project sheet printing failed.", exception);
            _dialogService.ShowError(
                _localizationService.GetString("Error.ProjectSheetPrintTitle", "Projektblatt konnte nicht gedruckt werden"),
                _localizationService.Format("Status.ProjectSheetPrintFailedFormat", exception.Message));
        }
    }

    private void OnExportPdfClicked(object sender, RoutedEventArgs e)
    {
        string? fileName = _dialogService.ShowSaveFileDialog(
            _localizationService.GetString("ProjectSheet.ExportPdfDialogTitle", "Projektblatt als PDF speichern"),
            _localizationService.GetString("Specimen.ExportPdfFilter", "PDF-Dateien (*.pdf)|*.pdf"),
            _snapshot.DefaultPdfFileName,
            ".pdf");
        // A null or blank name means the save dialog was dismissed, so nothing is exported.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return;
        }

        try
        {
            // If this throws, the status line keeps its previous text and the exception message
            // goes into the error dialog.
            _outputService.ExportPdf(_snapshot, fileName);
            StatusTextBlock.Text = _localizationService.Format("Status.ProjectSheetPdfExportedFormat", fileName);
        }
        catch (Exception exception)
        {
            ApplicationLog.Error("Project sheet PDF export failed.", exception);
            _dialogService.ShowError(
                _localizationService.GetString("Error.ProjectSheetPdfExportTitle", "Projektblatt-PDF konnte nicht gespeichert werden"),
                _localizationService.Format("Status.ProjectSheetPdfExportFailedFormat", exception.Message));
        }
    }

    private void OnCloseClicked(object sender, RoutedEventArgs e) => Close();
}
