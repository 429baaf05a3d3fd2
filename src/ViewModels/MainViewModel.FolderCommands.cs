/*
 * Runs the main window's folder commands: temporary activation and deactivation of the fonts in a
 * selected folder tree, opening or probing a selected font file, glyph coverage checks for sample
 * text, a preset range or a whole folder, and a per-font project sheet. Each folder command first
 * gets the tree's font paths from the library service and maps them to loaded font entries with
 * FindFontByPath. It then passes file paths to the activation or coverage service and writes the
 * results back onto those entries. The project sheet reuses the folder coverage run, then reads
 * FolderCoverageResults and FontConflictGroups to build one page per font. StatusText and
 * FolderCoverageSummaryText carry progress, while IsActivationBatchRunning and IsCoverageBusy mark
 * running batches.
 */
namespace FontWerk.ViewModels;

using System.Diagnostics;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontWerk.Models;
using FontWerk.Services;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Activates every font in the selected folder tree that isn't already installed, marks the
    /// folder's activation set as active and reloads the folders. The final status reports how many
    /// fonts were activated and how many failed, and the failures include fonts that were excluded
    /// before the service call.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanModifySelectedFolderActivation))]
    private async Task ActivateSelectedFolderFontsAsync()
    {
        if (SelectedFontFolder?.Id is not long folderId)
        {
            return;
        }

        IReadOnlyCollection<string> paths = await _fontLibraryService.GetFontPathsForFolderTreeAsync(folderId);
        // Paths with no loaded entry and fonts that are already installed are dropped. DistinctBy
        // collapses a font reached through several subfolders, comparing paths case-insensitively.
        FontFileInfo[] allRequestedFonts = paths
            .Select(FindFontByPath)
            .Where(font => font is not null && !font.IsInstalled)
            .Cast<FontFileInfo>()
            .DistinctBy(font => font.FilePath, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        FontFileInfo[] fonts = allRequestedFonts
            .Where(font => !font.HasError && !string.IsNullOrWhiteSpace(font.FilePath))
            .ToArray();

        // Fonts with a load error or a blank path are never sent to the service but still count as
        // failed. Example: 5 fonts requested, 1 with an error, so 4 are sent; 3 succeed and 1
        // fails, and the status shows 3 activated and 2 failed.
        int initiallyFailed = allRequestedFonts.Length - fonts.Length;
        // Declining the warning dialog returns before any state changes. When no font remains, the
        // confirmation is skipped and the rest of the method still runs with an empty batch.
        if (fonts.Length > 0 && !ConfirmActivationWarnings(fonts))
        {
            return;
        }

        // The busy flags are set before the await and cleared in finally, so the UI state is
        // restored even when the service call or the folder reload throws.
        IsActivationBatchRunning = true;

        foreach (FontFileInfo font in fonts)
        {
            font.IsActivationChanging = true;
        }

        try
        {
            IReadOnlyList<FontActivationResult> results = await _fontActivationService.ActivateFontsAsync(fonts.Select(font => font.FilePath));
            // Results are matched back by path, not by position. A second result with the same
            // path, ignoring case, would make ToDictionary throw.
            Dictionary<string, FontActivationResult> resultsByPath = results.ToDictionary(
                result => result.FilePath,
                StringComparer.OrdinalIgnoreCase);

            int activated = 0;
            int failed = initiallyFailed;

            foreach (FontFileInfo font in fonts)
            {
                // A font that gets no result from the service counts as failed and keeps its
                // previous activation state and error text.
                if (!resultsByPath.TryGetValue(font.FilePath, out FontActivationResult? result))
                {
                    failed++;
                    continue;
                }

                font.ActivationError = result.ErrorMessage;
                font.IsTemporarilyActive = result.Succeeded;

                if (result.Succeeded)
                {
                    activated++;
                }
                else
                {
                    failed++;
                }
            }

            // The set is marked active whatever the counts are. The folder list is then reloaded
            // with this folder's id before the activation bindings are refreshed.
            await _fontLibraryService.SetFolderActivationSetActiveAsync(folderId, true);
            await LoadFoldersAsync(folderId);
            RefreshActivationBindings();
            StatusText = _localizationService.Format("Status.FolderActivationFinishedFormat", activated, failed);
        }
        finally
        {
            foreach (FontFileInfo font in fonts)
            {
                font.IsActivationChanging = false;
            }

            IsActivationBatchRunning = false;
        }
    }

    /// <summary>
    /// Deactivates the fonts in the selected folder tree that this application activated, skipping
    /// installed fonts and any font that another active folder still needs. The status reports how
    /// many fonts were deactivated and how many were kept.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanModifySelectedFolderActivation))]
    private async Task DeactivateSelectedFolderFontsAsync()
    {
        if (SelectedFontFolder?.Id is not long folderId)
        {
            return;
        }

        IReadOnlyCollection<string> paths = await _fontLibraryService.GetFontPathsForFolderTreeAsync(folderId);

        // Fonts still required by another active folder remain active. Already installed
        // fonts are outside this application's activation scope and are skipped.
        await _fontLibraryService.SetFolderActivationSetActiveAsync(folderId, false);
        // This folder's flag is cleared before the required paths are gathered, so the set is
        // computed with this folder already switched off.
        HashSet<string> requiredPaths = await GetRequiredActivationPathsAsync();

        int kept = 0;
        List<FontFileInfo> fonts = new();
        // Each duplicate path from the tree is visited once. Unknown and installed paths are
        // skipped first, so kept counts only fonts that would otherwise have been deactivated.
        foreach (string path in paths.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            FontFileInfo? font = FindFontByPath(path);
            if (font is null || font.IsInstalled)
            {
                continue;
            }

            if (requiredPaths.Contains(path))
            {
                kept++;
                continue;
            }

            fonts.Add(font);
        }

        IsActivationBatchRunning = true;

        foreach (FontFileInfo font in fonts)
        {
            font.IsActivationChanging = true;
        }

        try
        {
            IReadOnlyList<FontActivationResult> results = await _fontActivationService.DeactivateFontsAsync(fonts.Select(font => font.FilePath));
            Dictionary<string, FontActivationResult> resultsByPath = results.ToDictionary(
                result => result.FilePath,
                StringComparer.OrdinalIgnoreCase);

            int deactivated = 0;

            foreach (FontFileInfo font in fonts)
            {
                // Unlike activation, a missing result here is neither counted nor reported, and
                // the font stays as it was.
                if (!resultsByPath.TryGetValue(font.FilePath, out FontActivationResult? result))
                {
                    continue;
                }

                font.ActivationError = result.ErrorMessage;

                // A failed deactivation only records the error and leaves IsTemporarilyActive
                // unchanged, so the entry still shows as active.
                if (result.Succeeded)
                {
                    font.IsTemporarilyActive = false;
                    deactivated++;
                }
            }

            await LoadFoldersAsync(folderId);
            RefreshActivationBindings();
            // Failures do not appear in this status, only the deactivated and kept counts.
            // Example: 6 fonts, 2 kept and 4 sent; if 3 succeed, the status shows 3 deactivated
            // and 2 kept.
            StatusText = _localizationService.Format("Status.FolderDeactivationFinishedFormat", deactivated, kept);
        }
        finally
        {
            foreach (FontFileInfo font in fonts)
            {
                font.IsActivationChanging = false;
            }

            IsActivationBatchRunning = false;
        }
    }

    /// <summary>
    /// Opens the selected font's location in Explorer with the file highlighted. If the file is
    /// gone but its directory exists, the directory is opened instead; if neither exists, only the
    /// status text reports it.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenSelectedFontFolderInExplorer))]
    private void OpenSelectedFontFolderInExplorer()
    {
        if (SelectedFont is null || string.IsNullOrWhiteSpace(SelectedFont.FilePath))
        {
            return;
        }

        try
        {
            if (File.Exists(SelectedFont.FilePath))
            {
                // The /select switch makes Explorer open the containing folder with this file
                // selected. The path is quoted so that spaces don't split the argument.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = $"/select,\"{SelectedFont.FilePath}\"",
                    UseShellExecute = true,
                });

                return;
            }

            string? folderPath = Path.GetDirectoryName(SelectedFont.FilePath);
            if (!string.IsNullOrWhiteSpace(folderPath) && Directory.Exists(folderPath))
            {
                // With UseShellExecute, the shell opens a directory path given as FileName with
                // its default handler for folders.
                Process.Start(new ProcessStartInfo
                {
                    FileName = folderPath,
                    UseShellExecute = true,
                });

                return;
            }

            StatusText = _localizationService.Format("Status.FontFolderCannotBeOpenedFormat", SelectedFont.DisplayName);
        }
        catch (Exception ex)
        {
            // Any exception from starting the process is shown as an error that names the font, so
            // the command itself never throws.
            ShowOperationError(
                "Error.OpenFontFolderTitle",
                "Speicherort konnte nicht geöffnet werden",
                "Status.FontFolderOpenFailedFormat",
                "Der Speicherort der Schrift {0} konnte nicht geöffnet werden: {1}",
                ex,
                SelectedFont.DisplayName);
        }
    }

    /// <summary>
    /// Tests whether the selected font file can be opened for exclusive write and shows the outcome
    /// in the status and in a dialog. A blocked file is also logged as a warning. This command uses
    /// the same enable rule as the open-location command.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenSelectedFontFolderInExplorer))]
    private void CheckSelectedFontFileAccess()
    {
        if (SelectedFont is null || string.IsNullOrWhiteSpace(SelectedFont.FilePath))
        {
            return;
        }

        bool accessible = _fontFileAccessDiagnosticService.CanOpenForExclusiveWrite(SelectedFont.FilePath, out string? errorMessage);
        if (accessible)
        {
            string message = _localizationService.Format("Diagnostics.FileAccessAvailableFormat", SelectedFont.DisplayName);
            StatusText = message;
            _dialogService.ShowInformation(_localizationService.GetString("Diagnostics.FileAccessTitle", "Dateizugriff prüfen"), message);
            return;
        }

        // A missing error message is formatted as empty text, so the format string always receives
        // both arguments.
        string blockedMessage = _localizationService.Format("Diagnostics.FileAccessBlockedFormat", SelectedFont.DisplayName, errorMessage ?? string.Empty);
        StatusText = blockedMessage;
        ApplicationLog.Warning($"Font file access check failed for '{SelectedFont.FilePath}': {errorMessage}");
        _dialogService.ShowError(_localizationService.GetString("Diagnostics.FileAccessTitle", "Dateizugriff prüfen"), blockedMessage);
    }

    /// <summary>
    /// Checks coverage of the code points in the current sample text under the fixed set id
    /// "sample-text".
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCheckSampleTextCoverage))]
    private async Task CheckSampleTextCoverageAsync()
    {
        IReadOnlyList<int> requiredCodePoints = CharacterCoverageCodePointBuilder.FromText(SampleText);
        await AnalyzeCoverageAsync(
            "sample-text",
            requiredCodePoints,
            _localizationService.GetString("Coverage.Scope.SampleText", "aktuelle Textprobe"));
    }

    /// <summary>
    /// Checks coverage of the selected preset's code points, and the sample text is passed along as
    /// well. With no preset, the set id falls back to "custom" and the scope name to the generic
    /// range label.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCheckSelectedRangeCoverage))]
    private async Task CheckSelectedRangeCoverageAsync()
    {
        SampleTextPreset? preset = SelectedSampleTextPreset;

        IReadOnlyList<int> requiredCodePoints = CharacterCoverageCodePointBuilder.FromPreset(
            preset,
            SampleText);

        string scopeName = preset?.DisplayName ?? _localizationService.GetString("Coverage.Scope.SelectedRange", "ausgewählter Zeichenbereich");

        await AnalyzeCoverageAsync(
            preset?.Id ?? SampleTextPreset.CustomId,
            requiredCodePoints,
            scopeName);
    }

    /// <summary>
    /// Checks every font in the selected folder tree against the preset's code points. It fills
    /// FolderCoverageResults with one row per path and sets the folder's coverage status.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCheckSelectedFolderCoverage))]
    private async Task CheckSelectedFolderCoverageAsync()
    {
        if (SelectedFontFolder?.Id is not long folderId)
        {
            return;
        }

        string folderName = SelectedFontFolder.Name;
        SampleTextPreset? preset = SelectedSampleTextPreset;
        IReadOnlyList<int> requiredCodePoints = CharacterCoverageCodePointBuilder.FromPreset(preset, SampleText);
        string scopeName = preset?.DisplayName ?? _localizationService.GetString("Coverage.Scope.SelectedRange", "ausgewählter Zeichenbereich");

        // With nothing to check, the folder is marked Failed and old rows are cleared. This return
        // comes before IsCoverageBusy is set, so the flag is left untouched.
        if (requiredCodePoints.Count == 0)
        {
            FolderCoverageSummaryText = _localizationService.GetString("Coverage.NoCharacters", "Keine prüfbaren Zeichen vorhanden.");
            FolderCoverageResults.Clear();
            SetFolderCoverageStatus(folderId, FolderCoverageStatus.Failed);
            return;
        }

        try
        {
            IsCoverageBusy = true;
            FolderCoverageResults.Clear();
            FolderCoverageSummaryText = _localizationService.Format("Coverage.Folder.CheckingFormat", folderName);

            IReadOnlyCollection<string> paths = await _fontLibraryService.GetFontPathsForFolderTreeAsync(folderId);
            // Paths with no loaded entry become placeholders, so every path in the tree gets a
            // row. Rows are sorted by display name using the current culture.
            FontFileInfo[] fonts = paths
                .Select(path => FindFontByPath(path) ?? CreateUnavailableFontPlaceholder(path))
                .OrderBy(font => font.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToArray();

            // This return is inside the try block, so finally still clears IsCoverageBusy.
            if (fonts.Length == 0)
            {
                FolderCoverageSummaryText = _localizationService.Format("Coverage.Folder.NoFontsFormat", folderName);
                SetFolderCoverageStatus(folderId, FolderCoverageStatus.Failed);
                return;
            }

            int complete = 0;
            int incomplete = 0;
            int failed = 0;

            foreach (FontFileInfo font in fonts)
            {
                FontCoverageResult result;

                // Fonts that can't be read are not sent to the coverage service. They get a result
                // with zero supported code points and an unavailable-file message.
                if (font.HasError || string.IsNullOrWhiteSpace(font.FilePath) || !File.Exists(font.FilePath))
                {
                    result = new FontCoverageResult
                    {
                        FontFilePath = font.FilePath,
                        CoverageSetId = preset?.Id ?? SampleTextPreset.CustomId,
                        RequiredCount = requiredCodePoints.Count,
                        SupportedCount = 0,
                        ErrorMessage = _localizationService.GetString("Coverage.FontFileUnavailable", "Schriftdatei nicht verfügbar."),
                    };
                }
                else
                {
                    // Fonts are analysed one at a time in display order, and each row is added as
                    // soon as its result arrives.
                    result = await _fontCoverageService.AnalyzeAsync(
                        font.FilePath,
                        preset?.Id ?? SampleTextPreset.CustomId,
                        requiredCodePoints);
                }

                if (!result.Succeeded)
                {
                    failed++;
                }
                else if (result.IsComplete)
                {
                    complete++;
                }
                else
                {
                    incomplete++;
                }

                FolderCoverageResults.Add(new FolderCoverageFontResult
                {
                    DisplayName = font.DisplayName,
                    FilePath = font.FilePath,
                    RequiredCount = result.RequiredCount,
                    SupportedCount = result.SupportedCount,
                    CoveragePercent = result.CoveragePercent,
                    MissingGlyphs = result.MissingGlyphs,
                    ErrorMessage = result.ErrorMessage,
                });
            }

            // A failure outranks an incomplete font, which outranks a complete one. Example: 4
            // fonts with 3 complete and 1 incomplete give Incomplete; one more failed font would
            // make the status Failed.
            FolderCoverageStatus folderStatus = failed > 0
                ? FolderCoverageStatus.Failed
                : incomplete > 0
                    ? FolderCoverageStatus.Incomplete
                    : FolderCoverageStatus.Complete;

            SetFolderCoverageStatus(folderId, folderStatus);

            FolderCoverageSummaryText = _localizationService.Format("Coverage.Folder.ResultFormat", folderName, scopeName, complete, incomplete, failed, fonts.Length);
            StatusText = FolderCoverageSummaryText;
        }
        finally
        {
            IsCoverageBusy = false;
        }
    }

    /// <summary>
    /// Runs the folder coverage check, builds a project sheet with one page per font from those
    /// results and opens the preview.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanShowProjectSheet))]
    private async Task ShowProjectSheetAsync()
    {
        // The selection and sample text are captured before any await, so the sheet uses the
        // values that were current when the command started.
        FontFolderViewModel? folder = SelectedFontFolder;
        SampleTextPreset? preset = SelectedSampleTextPreset;
        string sampleText = SampleText;

        if (folder?.Id is null || preset is null)
        {
            return;
        }

        string? checkedSummary = null;

        try
        {
            await CheckSelectedFolderCoverageAsync();
            checkedSummary = FolderCoverageSummaryText;

            // If the selected folder changed during the check, or the check produced no rows, no
            // sheet is built.
            if (SelectedFontFolder?.Id != folder.Id || FolderCoverageResults.Count == 0)
            {
                return;
            }

            // The coverage check clears IsCoverageBusy in its own finally block, so the flag is
            // set again here for the sheet phase.
            IsCoverageBusy = true;
            // Conflict groups are refreshed first because GetFontConflictTexts reads
            // FontConflictGroups while each page is built.
            RefreshFontConflictAnalysisCore();
            FolderCoverageSummaryText = _localizationService.Format("ProjectSheet.PreparingFormat", GetProjectDisplayName(folder));
            StatusText = FolderCoverageSummaryText;
            ProjectSheetSnapshot projectSheet = await CreateProjectSheetSnapshotAsync(folder, preset, sampleText);
            // The snapshot builder overwrites the summary with per-font progress. The coverage
            // summary is restored here, and again in finally when an exception interrupts.
            FolderCoverageSummaryText = checkedSummary;

            if (projectSheet.Pages.Count == 0)
            {
                return;
            }

            _dialogService.ShowProjectSheetPreview(projectSheet);
            StatusText = _localizationService.Format("Status.ProjectSheetCreatedFormat", projectSheet.Pages.Count);
        }
        catch (Exception ex)
        {
            ShowOperationError(
                "Error.ProjectSheetPreviewTitle",
                "Projektblatt konnte nicht erstellt werden",
                "Status.ProjectSheetPreviewFailedFormat",
                "Projektblatt konnte nicht erstellt werden: {0}",
                ex);
        }
        finally
        {
            // checkedSummary stays null if the coverage check itself threw, and the summary is
            // then left as that check set it.
            if (!string.IsNullOrWhiteSpace(checkedSummary))
            {
                FolderCoverageSummaryText = checkedSummary;
            }

            IsCoverageBusy = false;
        }
    }

    /// <summary>
    /// Builds one page per path in the folder tree, sorted by display name and then by path so that
    /// fonts with equal names keep a stable order. Range coverage comes from FolderCoverageResults,
    /// while sample-text coverage is analysed here for each font.
    /// </summary>
    private async Task<ProjectSheetSnapshot> CreateProjectSheetSnapshotAsync(
        FontFolderViewModel folder,
        SampleTextPreset preset,
        string sampleText)
    {
        if (folder.Id is not long folderId)
        {
            return new ProjectSheetSnapshot();
        }

        IReadOnlyCollection<string> paths = await _fontLibraryService.GetFontPathsForFolderTreeAsync(folderId);
        FontFileInfo[] fonts = paths
            .Select(path => FindFontByPath(path) ?? CreateUnavailableFontPlaceholder(path))
            .OrderBy(font => font.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(font => font.FilePath, StringComparer.CurrentCultureIgnoreCase)
            .ToArray();

        // Grouping before ToDictionary keeps the first row for each path, so repeated paths cannot
        // make the dictionary throw.
        Dictionary<string, FolderCoverageFontResult> coverageByPath = FolderCoverageResults
            .GroupBy(result => result.FilePath, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        IReadOnlyList<int> sampleCodePoints = CharacterCoverageCodePointBuilder.FromText(sampleText);
        // Only the number of the preset's code points is needed, for fonts that have no row in the
        // folder results.
        int rangeRequiredCount = CharacterCoverageCodePointBuilder.FromPreset(preset, sampleText).Count;
        // A single timestamp is taken so that every page shows the same creation time.
        DateTime createdAt = DateTime.Now;
        string projectDisplayName = GetProjectDisplayName(folder);
        List<ProjectSheetPageSnapshot> pages = new(fonts.Length);

        for (int index = 0; index < fonts.Length; index++)
        {
            FontFileInfo font = fonts[index];
            FolderCoverageSummaryText = _localizationService.Format("ProjectSheet.PreparingFontFormat", index + 1, fonts.Length, font.DisplayName);
            StatusText = FolderCoverageSummaryText;

            FolderCoverageFontResult rangeCoverage = coverageByPath.TryGetValue(font.FilePath, out FolderCoverageFontResult? coverage)
                ? coverage
                : CreateUnavailableFolderCoverageResult(font, rangeRequiredCount);

            IReadOnlySet<int> sampleMissingCodePoints;
            // When there are no sample code points, nothing counts as missing. When the font is
            // unreadable or its analysis fails, every sample code point is passed to the preview
            // segment builder as missing.
            if (sampleCodePoints.Count == 0)
            {
                sampleMissingCodePoints = new HashSet<int>();
            }
            else if (font.HasError || string.IsNullOrWhiteSpace(font.FilePath) || !File.Exists(font.FilePath))
            {
                sampleMissingCodePoints = sampleCodePoints.ToHashSet();
            }
            else
            {
                FontCoverageResult sampleCoverage = await _fontCoverageService.AnalyzeAsync(
                    font.FilePath,
                    "project-sheet-sample-text",
                    sampleCodePoints);

                sampleMissingCodePoints = sampleCoverage.Succeeded
                    ? sampleCoverage.MissingGlyphs.Select(glyph => glyph.CodePoint).ToHashSet()
                    : sampleCodePoints.ToHashSet();
            }

            (string conflictSummary, string conflictDetails) = GetFontConflictTexts(font);

            // Blank text fields become "-" and all others are trimmed. ProjectName falls back to
            // the folder name, and DisplayName falls back to the file name.
            pages.Add(new ProjectSheetPageSnapshot
            {
                FolderName = DisplayValue(folder.Name),
                ProjectName = DisplayValue(folder.ProjectName, folder.Name),
                CustomerName = DisplayValue(folder.CustomerName),
                Languages = DisplayValue(folder.Languages),
                Notes = DisplayValue(folder.Notes),
                CoverageScopeName = DisplayValue(preset.DisplayName),
                DisplayName = DisplayValue(font.DisplayName, font.FileName),
                FamilyName = DisplayValue(font.FamilyName),
                FaceName = DisplayValue(font.FaceName),
                Win32FamilyName = DisplayValue(font.Win32FamilyName),
                Style = DisplayValue(font.Style),
                Weight = DisplayValue(font.Weight),
                Stretch = DisplayValue(font.Stretch),
                Version = DisplayValue(font.Version),
                Manufacturer = DisplayValue(font.Manufacturer),
                Designer = DisplayValue(font.Designer),
                PostScriptName = DisplayValue(font.PostScriptName),
                Sha256Hash = DisplayValue(font.Sha256Hash),
                FilePath = DisplayValue(font.FilePath),
                Error = string.IsNullOrWhiteSpace(font.Error) ? string.Empty : font.Error.Trim(),
                PreviewFontFamily = CreatePreviewFontFamily(font),
                PreviewSegments = PreviewTextSegmentBuilder.Build(sampleText, sampleMissingCodePoints),
                CoverageSummaryText = FormatFolderCoverageSummary(rangeCoverage, preset.DisplayName),
                MissingGlyphsText = FormatMissingGlyphs(rangeCoverage.MissingGlyphs),
                ConflictSummaryText = conflictSummary,
                ConflictDetailsText = conflictDetails,
                PageNumber = index + 1,
                TotalPages = fonts.Length,
                CreatedAt = createdAt,
            });
        }

        return new ProjectSheetSnapshot
        {
            DisplayTitle = _localizationService.Format("ProjectSheet.DocumentTitleFormat", projectDisplayName),
            DefaultPdfFileName = CreateProjectSheetPdfFileName(projectDisplayName),
            Pages = pages,
        };
    }

    /// <summary>
    /// Stands in for a folder coverage row when a font has none. It has zero supported code points,
    /// an empty missing-glyph list and the unavailable-file message.
    /// </summary>
    private FolderCoverageFontResult CreateUnavailableFolderCoverageResult(FontFileInfo font, int requiredCount)
    {
        return new FolderCoverageFontResult
        {
            DisplayName = font.DisplayName,
            FilePath = font.FilePath,
            RequiredCount = requiredCount,
            SupportedCount = 0,
            MissingGlyphs = Array.Empty<MissingGlyphInfo>(),
            ErrorMessage = _localizationService.GetString("Coverage.FontFileUnavailable", "Schriftdatei nicht verfügbar."),
        };
    }

    /// <summary>
    /// Formats one font's range-coverage line. A failed result shows only its error; any other
    /// result shows the supported and required counts and the percentage, using either the complete
    /// or the incomplete wording.
    /// </summary>
    private string FormatFolderCoverageSummary(FolderCoverageFontResult result, string scopeName)
    {
        if (!result.Succeeded)
        {
            return _localizationService.Format("Coverage.FailedFormat", result.ErrorMessage);
        }

        scopeName = string.IsNullOrWhiteSpace(scopeName)
            ? _localizationService.GetString("Coverage.Scope.SelectedRange", "ausgewählter Zeichenbereich")
            : scopeName;

        return result.IsComplete
            ? _localizationService.Format("Coverage.CompleteFormat", scopeName, result.SupportedCount, result.RequiredCount, result.CoveragePercent)
            : _localizationService.Format("Coverage.IncompleteFormat", scopeName, result.SupportedCount, result.RequiredCount, result.CoveragePercent);
    }

    /// <summary>
    /// Collects the conflict groups that contain this font's path, compared case-insensitively.
    /// With none, the summary says there are no conflicts and the details are empty. Otherwise the
    /// summary gives the group count, and the details give one line per group with its severity
    /// glyph, kind name and summary.
    /// </summary>
    private (string Summary, string Details) GetFontConflictTexts(FontFileInfo font)
    {
        FontConflictAnalysisGroup[] groups = FontConflictGroups
            .Where(group => group.Files.Any(file => string.Equals(file.FilePath, font.FilePath, StringComparison.OrdinalIgnoreCase)))
            .ToArray();

        if (groups.Length == 0)
        {
            return (
                _localizationService.GetString("Analysis.Selected.NoConflicts", "Für diese Schrift wurden keine Dubletten oder Konflikte gefunden."),
                string.Empty);
        }

        return (
            _localizationService.Format("Analysis.Selected.SummaryFormat", groups.Length),
            string.Join(Environment.NewLine, groups.Select(group => $"{group.SeverityGlyph} {group.KindName}: {group.Summary}")));
    }

    /// <summary>
    /// Uses the project name, or the folder name when the project name is blank. Example:
    /// ProjectName "  " with Name "Brochure" gives "Brochure".
    /// </summary>
    private static string GetProjectDisplayName(FontFolderViewModel folder)
    {
        return string.IsNullOrWhiteSpace(folder.ProjectName)
            ? folder.Name
            : folder.ProjectName;
    }

    /// <summary>
    /// Returns the trimmed value, or the fallback when the value is null, empty or whitespace.
    /// Example: " Regular " gives "Regular" and null gives "-". The fallback itself is returned
    /// without trimming.
    /// </summary>
    private static string DisplayValue(string? value, string fallback = "-")
    {
        return string.IsNullOrWhiteSpace(value)
            ? fallback
            : value.Trim();
    }
}
