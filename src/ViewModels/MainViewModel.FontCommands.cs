/*
 * Keeps the sample-text preview, coverage checks, font removal, specimen output and conflict
 * analysis of the main window in step with the font library. Removal starts in the library service
 * and the saved settings. Only after that succeeds does the in-memory _allFonts array shrink and
 * the conflict groups, folder filter, folder list and preview refresh, in that order. The preview
 * uses a replaceable cancellation token source so that only the newest request can write
 * SampleTextPreviewSegments. The conflict analysis rebuilds FontConflictGroups and every font's
 * ConflictBadges from _allFonts on each run, so it must run again whenever that array changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontWerk.Models;
using FontWerk.Services;

namespace FontWerk.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Builds the suggested PDF name from a project name. For example, "  Mein Projekt: A/B " is
    /// trimmed, ':' and '/' become '_' on Windows, and splitting on spaces gives "Mein", "Projekt_"
    /// and "A_B". The result is "FontWerk_Projektblatt_Mein_Projekt__A_B.pdf".
    /// </summary>
    private static string CreateProjectSheetPdfFileName(string projectName)
    {
        // A null, empty or blank project name falls back to "Projekt", so the file name never ends
        // up with an empty middle part.
        string baseName = string.IsNullOrWhiteSpace(projectName) ? "Projekt" : projectName.Trim();
        foreach (char invalidCharacter in Path.GetInvalidFileNameChars())
        {
            baseName = baseName.Replace(invalidCharacter, '_');
        }

        // Splitting with RemoveEmptyEntries turns any run of spaces into a single underscore and
        // drops spaces at either end.
        baseName = string.Join("_", baseName.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        return "FontWerk_Projektblatt_" + baseName + ".pdf";
    }

    /// <summary>
    /// Called again on every change that affects the preview. Each call cancels and replaces the
    /// token source of the call before it, so at most one request can still publish segments.
    /// </summary>
    private async Task RefreshSampleTextPreviewAsync()
    {
        _sampleTextPreviewCancellationTokenSource?.Cancel();
        _sampleTextPreviewCancellationTokenSource?.Dispose();
        _sampleTextPreviewCancellationTokenSource = new CancellationTokenSource();
        CancellationToken cancellationToken = _sampleTextPreviewCancellationTokenSource.Token;

        // Font and text are read once here, so changes made while this call waits cannot mix one
        // request's text with another request's font.
        FontFileInfo? font = SelectedFont;
        string text = SampleText;
        if (string.IsNullOrEmpty(text))
        {
            // Empty text shows no segments at all, rather than one empty segment.
            SampleTextPreviewSegments = Array.Empty<PreviewTextSegment>();
            return;
        }

        // Without a usable font file, the whole text is shown as one plain segment and no glyph is
        // marked as missing.
        if (font == null || font.HasError || string.IsNullOrWhiteSpace(font.FilePath))
        {
            SampleTextPreviewSegments = new[] { new PreviewTextSegment { Text = text } };
            return;
        }

        // The plain text appears at once and stays while the coverage check runs, so the preview
        // never goes blank during typing.
        SampleTextPreviewSegments = new[] { new PreviewTextSegment { Text = text } };

        try
        {
            // The 120 ms wait is a debounce: a newer call cancels this token during the delay,
            // which throws OperationCanceledException before any coverage work starts.
            await Task.Delay(120, cancellationToken);
            IReadOnlyList<int> codePoints = CharacterCoverageCodePointBuilder.FromText(text);
            if (codePoints.Count == 0)
            {
                SampleTextPreviewSegments = new[] { new PreviewTextSegment { Text = text } };
                return;
            }

            // Every preview request uses the fixed coverage set id "sample-text-preview" with the
            // code points taken from the current text.
            FontCoverageResult result = await _fontCoverageService
                .AnalyzeAsync(font.FilePath, "sample-text-preview", codePoints, cancellationToken);

            // The check after the await keeps a result that finished after a newer request started
            // from overwriting that request's segments.
            cancellationToken.ThrowIfCancellationRequested();

            if (!result.Succeeded)
            {
                SampleTextPreviewSegments = new[] { new PreviewTextSegment { Text = text } };
                return;
            }

            // Only the missing code points are kept; the segment builder receives them together
            // with the original text.
            HashSet<int> missingCodePoints = result.MissingGlyphs
                .Select(static glyph => glyph.CodePoint)
                .ToHashSet();

            SampleTextPreviewSegments = PreviewTextSegmentBuilder.Build(text, missingCodePoints);
        }
        catch (OperationCanceledException)
        {
            // A newer preview request replaced this one.
        }
        catch (Exception exception)
        {
            // Any other failure is logged with the file path and leaves the whole text unmarked,
            // so a broken font never blocks the preview.
            ApplicationLog.Warning("Text sample preview coverage failed for font file: " + font.FilePath, exception);
            SampleTextPreviewSegments = new[] { new PreviewTextSegment { Text = text } };
        }
    }

    /// <summary>
    /// The two guards write a message and return without touching IsCoverageBusy. Exceptions from
    /// the coverage service are not caught here and reach the caller, and the finally block still
    /// clears the busy flag.
    /// </summary>
    private async Task AnalyzeCoverageAsync(string coverageSetId, IReadOnlyCollection<int> requiredCodePoints, string scopeName)
    {
        if (SelectedFont == null)
        {
            CoverageSummaryText = _localizationService.GetString("Coverage.NoFontSelected", "Keine Schrift ausgewählt.");
            CoverageMissingText = string.Empty;
            return;
        }

        if (requiredCodePoints.Count == 0)
        {
            CoverageSummaryText = _localizationService.GetString("Coverage.NoCharacters", "Keine prüfbaren Zeichen vorhanden.");
            CoverageMissingText = string.Empty;
            return;
        }

        try
        {
            IsCoverageBusy = true;
            CoverageSummaryText = _localizationService.GetString("Coverage.Checking", "Zeichenabdeckung wird geprüft ...");
            CoverageMissingText = string.Empty;
            // No cancellation token is passed, so a check that has started runs to completion even
            // if the selection changes meanwhile.
            FontCoverageResult result = await _fontCoverageService.AnalyzeAsync(SelectedFont.FilePath, coverageSetId, requiredCodePoints);
            ApplyCoverageResult(result, scopeName);
        }
        finally
        {
            IsCoverageBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanRemoveSelectedFontFromFolder))]
    private async Task RemoveSelectedFontFromFolderAsync()
    {
        // Acts only when a folder with a stored Id and a font are both selected. The font is
        // captured so the status text still names it after the refreshes change the selection.
        if (SelectedFontFolder?.Id is not long folderId || SelectedFont is not { } removedFont)
        {
            return;
        }

        // The badges and the folder filter are refreshed before the folder list reloads, and the
        // reload re-selects the same folder by its Id.
        await _fontLibraryService.RemoveFontFromFolderAsync(folderId, removedFont.FilePath);
        await RefreshFolderAssignmentBadgesAsync();
        await RefreshSelectedFolderFilterAsync();
        await LoadFoldersAsync(folderId);
        StatusText = _localizationService.Format("Status.FontRemovedFromFolderFormat", removedFont.DisplayName);
    }

    [RelayCommand(CanExecute = nameof(CanRemoveSelectedFontFromFontWerk))]
    private async Task RemoveSelectedFontFromFontWerkAsync()
    {
        FontFileInfo? font = SelectedFont;
        // CanRemoveSelectedFontFromFontWerk is checked again because the command can run after the
        // selection or the busy state has changed.
        if (font == null || !CanRemoveSelectedFontFromFontWerk())
        {
            return;
        }

        string title = _localizationService.GetString("Font.RemoveFromFontWerkConfirmTitle", "Schrift aus FontWerk entfernen");
        string message = _localizationService.Format("Font.RemoveFromFontWerkConfirmMessageFormat", font.FilePath);

        if (!_dialogService.ShowConfirmation(title, message))
        {
            return;
        }

        // Path, name and folder id are copied before any await, because the dialogs and refreshes
        // that follow can change SelectedFont and SelectedFontFolder.
        string removedPath = font.FilePath;
        string removedDisplayName = font.DisplayName;
        long? selectedFolderId = SelectedFontFolder?.Id;
        bool completed = false;

        try
        {
            IsBusy = true;

            if (font.IsTemporarilyActive)
            {
                // IsActivationChanging is set before deactivation starts, so the bindings
                // refreshed next show the font as in transition. The finally block always clears
                // it.
                font.IsActivationChanging = true;
                RefreshActivationBindings();
                bool deactivated = await DeactivateFontAsync(font, removePersistedRequest: true, suppressStatus: false, respectSharedActivation: false);
                // If deactivation fails, the removal stops with its own error. completed stays
                // false, so the library and settings are left unchanged.
                if (!deactivated)
                {
                    _dialogService.ShowError(
                        _localizationService.GetString("Font.RemoveFromFontWerkFailedTitle", "Schrift konnte nicht aus FontWerk entfernt werden"),
                        _localizationService.Format("Font.RemoveFromFontWerkDeactivateFailedFormat", removedDisplayName));
                    return;
                }
            }

            // Only references and the settings entry are removed; the font file itself stays on
            // disk.
            await _fontLibraryService.RemoveFontReferencesAsync(removedPath);
            // The filter drops the path regardless of case, and Distinct also merges entries that
            // differ only in case. The settings are saved on every successful removal, even when
            // nothing was filtered out.
            _settings!.AdditionalFontFiles = _settings.AdditionalFontFiles
                .Where(path => !string.Equals(path, removedPath, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            await _settingsService.SaveAsync(_settings);
            // completed becomes true only after the settings were saved, so a failure in any
            // earlier step leaves _allFonts and the views as they were.
            completed = true;
        }
        catch (Exception exception)
        {
            ApplicationLog.Error("External font could not be removed from FontWerk: " + removedPath, exception);
            _dialogService.ShowError(
                _localizationService.GetString("Font.RemoveFromFontWerkFailedTitle", "Schrift konnte nicht aus FontWerk entfernt werden"),
                _localizationService.Format("Font.RemoveFromFontWerkFailedMessageFormat", exception.Message));
        }
        finally
        {
            font.IsActivationChanging = false;
            IsBusy = false;
            RefreshActivationBindings();
        }

        if (!completed)
        {
            return;
        }

        // The in-memory list shrinks only here, after success; the conflict analysis must run next
        // because it reads _allFonts.
        _allFonts = _allFonts.Where(candidate => !string.Equals(candidate.FilePath, removedPath, StringComparison.OrdinalIgnoreCase)).ToArray();
        RefreshFontConflictAnalysisCore();
        await RefreshSelectedFolderFilterAsync();
        await LoadFoldersAsync(selectedFolderId);
        await RefreshSampleTextPreviewAsync();
        RemoveSelectedFontFromFontWerkCommand.NotifyCanExecuteChanged();
        StatusText = _localizationService.Format("Status.FontRemovedFromFontWerkFormat", removedDisplayName);
    }

    public async Task AssignFontToFolderAsync(FontFolderViewModel folder, FontFileInfo font)
    {
        // A folder without a stored Id cannot take assignments and is skipped silently.
        if (folder.Id is not long folderId)
        {
            return;
        }

        long? selectedFolderId = SelectedFontFolder?.Id;
        // A false result picks the "already assigned" status text instead of the "assigned" one.
        // Both cases reload the folders and refreshes in the same way.
        bool wasAssigned = await _fontLibraryService.AssignFontToFolderAsync(folderId, font);
        await LoadFoldersAsync(selectedFolderId);
        await RefreshFolderAssignmentBadgesAsync();
        await RefreshSelectedFolderFilterAsync();
        StatusText = wasAssigned
            ? _localizationService.Format("Status.FontAssignedToFolderFormat", font.DisplayName, folder.Name)
            : _localizationService.Format("Status.FontAlreadyAssignedToFolderFormat", font.DisplayName, folder.Name);
    }

    [RelayCommand]
    private void ResetSpecimenSampleText()
    {
        SpecimenSampleText = GetDefaultSpecimenSampleText();
    }

    [RelayCommand(CanExecute = nameof(CanCreateSpecimenSheetOutput))]
    private async Task ShowSpecimenSheetPreviewAsync()
    {
        // The preview, print and PDF export commands share one pattern: IsBusy is set, a fresh
        // snapshot is built, and any failure goes to ShowOperationError with its own keys and
        // fallback texts. IsBusy is then cleared in finally.
        IsBusy = true;
        try
        {
            StatusText = _localizationService.GetString("Status.SpecimenPreparing", "Musterblatt wird vorbereitet …");
            SpecimenSheetSnapshot snapshot = await CreateSpecimenSheetSnapshotAsync();
            _dialogService.ShowSpecimenSheetPreview(snapshot);
            // The status reports how many pages the snapshot holds.
            StatusText = _localizationService.Format("Status.SpecimenCreatedFormat", snapshot.Pages.Count);
        }
        catch (Exception exception)
        {
            ShowOperationError(
                "Error.SpecimenPreviewTitle",
                "Musterblatt-Vorschau fehlgeschlagen",
                "Status.SpecimenPreviewFailedFormat",
                "Musterblatt-Vorschau konnte nicht geöffnet werden: {0}",
                exception);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanCreateSpecimenSheetOutput))]
    private async Task PrintSpecimenSheetAsync()
    {
        IsBusy = true;
        try
        {
            StatusText = _localizationService.GetString("Status.SpecimenPreparing", "Musterblatt wird vorbereitet …");
            SpecimenSheetSnapshot snapshot = await CreateSpecimenSheetSnapshotAsync();
            // A false return from Print is reported as a canceled print, not as an error.
            bool printed = _specimenSheetOutputService.Print(snapshot);
            if (printed)
            {
                StatusText = _localizationService.GetString("Status.SpecimenPrinted", "Musterblatt wurde an den Drucker übergeben.");
            }
            else
            {
                StatusText = _localizationService.GetString("Status.SpecimenPrintCanceled", "Drucken des Musterblatts wurde abgebrochen.");
            }
        }
        catch (Exception exception)
        {
            ShowOperationError(
                "Error.SpecimenPrintTitle",
                "Musterblatt konnte nicht gedruckt werden",
                "Status.SpecimenPrintFailedFormat",
                "Musterblatt konnte nicht gedruckt werden: {0}",
                exception);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanCreateSpecimenSheetOutput))]
    private async Task ExportSpecimenSheetPdfAsync()
    {
        // The save dialog opens before IsBusy is set, so canceling it changes neither the busy
        // state nor the status text.
        string? filePath = _dialogService.ShowSaveFileDialog(
            _localizationService.GetString("Specimen.ExportPdfDialogTitle", "Musterblatt als PDF speichern"),
            _localizationService.GetString("Specimen.ExportPdfFilter", "PDF-Dateien (*.pdf)|*.pdf"),
            CreateSpecimenPdfFileName(),
            ".pdf");

        if (string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        IsBusy = true;
        try
        {
            StatusText = _localizationService.GetString("Status.SpecimenPreparing", "Musterblatt wird vorbereitet …");
            SpecimenSheetSnapshot snapshot = await CreateSpecimenSheetSnapshotAsync();
            _specimenSheetOutputService.ExportPdf(snapshot, filePath);
            StatusText = _localizationService.Format("Status.SpecimenPdfExportedFormat", filePath);
        }
        catch (Exception exception)
        {
            ShowOperationError(
                "Error.SpecimenPdfExportTitle",
                "PDF konnte nicht gespeichert werden",
                "Status.SpecimenPdfExportFailedFormat",
                "Musterblatt-PDF konnte nicht gespeichert werden: {0}",
                exception);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanCreateSpecimenSheetOutput()
    {
        // Output needs a selected font and no running operation; while IsBusy is true all three
        // specimen commands report that they cannot run.
        return SelectedFont != null && !IsBusy;
    }

    [RelayCommand]
    private void RefreshFontConflictAnalysis()
    {
        // Runs the full rebuild and then copies its summary into the status bar.
        RefreshFontConflictAnalysisCore();
        StatusText = FontConflictAnalysisSummaryText;
    }

    [RelayCommand(CanExecute = nameof(CanRemoveConflictFont))]
    private async Task RemoveConflictFontAsync(FontConflictAnalysisFileItem? item)
    {
        if (item == null)
        {
            return;
        }

        // The item can be stale, so the font is looked up again in _allFonts by path, ignoring
        // case.
        FontFileInfo? font = _allFonts.FirstOrDefault(candidate =>
            string.Equals(candidate.FilePath, item.FilePath, StringComparison.OrdinalIgnoreCase));

        if (font == null)
        {
            // If the font has disappeared meanwhile, the analysis is rebuilt so that the outdated
            // entry goes away.
            StatusText = _localizationService.Format("Status.AnalysisFontNoLongerAvailableFormat", item.DisplayName);
            RefreshFontConflictAnalysisCore();
            return;
        }

        // Only fonts from external folders can be removed here; installed fonts get an information
        // dialog and nothing else happens.
        if (font.SourceKind != FontSourceKind.ExternalFolder)
        {
            _dialogService.ShowInformation(
                _localizationService.GetString("Analysis.RemoveInstalledTitle", "Installierte Schrift"),
                _localizationService.GetString("Analysis.RemoveInstalledMessage", "Installierte Windows- und Benutzer-Schriften können an dieser Stelle nicht sicher entfernt werden. Verwenden Sie dafür die Windows-Schrifteinstellungen."));
            return;
        }

        string title = _localizationService.GetString("Analysis.RemoveConfirmTitle", "Schriftdatei entfernen");
        string message = _localizationService.Format("Analysis.RemoveConfirmMessageFormat", font.FilePath);

        if (!_dialogService.ShowConfirmation(title, message))
        {
            return;
        }

        string removedPath = font.FilePath;
        string removedDisplayName = font.DisplayName;
        long? selectedFolderId = SelectedFontFolder?.Id;
        bool completed = false;

        try
        {
            IsBusy = true;

            if (font.IsTemporarilyActive)
            {
                // An active font is deactivated before its file is deleted. If deactivation fails,
                // the method returns early: the file and references stay, and completed stays
                // false.
                bool deactivated = await DeactivateFontAsync(font, removePersistedRequest: true, suppressStatus: false, respectSharedActivation: false);
                if (!deactivated)
                {
                    _dialogService.ShowError(
                        _localizationService.GetString("Analysis.RemoveFailedTitle", "Schrift konnte nicht entfernt werden"),
                        _localizationService.Format("Analysis.RemoveDeactivateFailedFormat", removedDisplayName));
                    return;
                }
            }

            if (File.Exists(removedPath))
            {
                File.Delete(removedPath);
            }

            // If deleting the file throws, the references and settings are left alone and the
            // catch block shows the error.
            await _fontLibraryService.RemoveFontReferencesAsync(removedPath);

            int originalExternalPathCount = _settings!.AdditionalFontFiles.Count;
            _settings.AdditionalFontFiles = _settings.AdditionalFontFiles
                .Where(path => !string.Equals(path, removedPath, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Settings are saved only when the count changed. For example, ["D:\f.otf",
            // "d:\F.OTF", "E:\g.ttf"] minus "E:\g.ttf" shrinks from 3 to 1 entries and is saved. A
            // path that was not listed, with no duplicates, causes no save.
            if (_settings.AdditionalFontFiles.Count != originalExternalPathCount)
            {
                await _settingsService.SaveAsync(_settings);
            }

            completed = true;
        }
        catch (Exception exception)
        {
            ApplicationLog.Error("External font file could not be removed: " + removedPath, exception);
            _dialogService.ShowError(
                _localizationService.GetString("Analysis.RemoveFailedTitle", "Schrift konnte nicht entfernt werden"),
                _localizationService.Format("Analysis.RemoveFailedMessageFormat", exception.Message));
        }
        finally
        {
            IsBusy = false;
        }

        if (!completed)
        {
            return;
        }

        // After the file is gone, the font leaves the in-memory list and the analysis, folder
        // filter, folders and sample preview are rebuilt from it.
        _allFonts = _allFonts.Where(candidate => !string.Equals(candidate.FilePath, removedPath, StringComparison.OrdinalIgnoreCase)).ToArray();
        RefreshFontConflictAnalysisCore();
        await RefreshSelectedFolderFilterAsync();
        await LoadFoldersAsync(selectedFolderId);
        await RefreshSampleTextPreviewAsync();
        StatusText = _localizationService.Format("Status.AnalysisFontRemovedFormat", removedDisplayName);
    }

    private bool CanRemoveConflictFont(FontConflictAnalysisFileItem? item)
    {
        // A null item, a running operation or a running activation batch all make the command
        // unavailable.
        return !IsBusy && !IsActivationBatchRunning && item?.CanRemove == true;
    }

    private void RefreshFontConflictAnalysisCore()
    {
        // The groups and the badges of every font, including broken ones, are cleared first,
        // because the detectors below only add. Otherwise old conflicts would pile up on each run.
        FontConflictGroups.Clear();

        foreach (FontFileInfo font in _allFonts)
        {
            font.ConflictBadges.Clear();
        }

        // Fonts that failed to load or have no path still lose their old badges but take no part
        // in the analysis.
        FontFileInfo[] analysisFonts = _allFonts
            .Where(font => !font.HasError && !string.IsNullOrWhiteSpace(font.FilePath))
            .ToArray();

        // The detectors append to FontConflictGroups one after another, so one font can collect
        // badges from several kinds of conflict.
        AddExactDuplicateGroups(analysisFonts);
        AddPostScriptConflictGroups(analysisFonts);
        AddNameConflictGroups(analysisFonts);
        AddVersionConflictGroups(analysisFonts);

        // Groups are sorted by severity, highest first, then by title ignoring case, and written
        // back into the same collection so bindings keep their reference.
        List<FontConflictAnalysisGroup> orderedGroups = FontConflictGroups
            .OrderByDescending(group => group.Severity)
            .ThenBy(group => group.Title, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        FontConflictGroups.Clear();
        foreach (FontConflictAnalysisGroup group in orderedGroups)
        {
            FontConflictGroups.Add(group);
        }

        FontConflictAnalysisSummaryText = FontConflictGroups.Count == 0
            ? _localizationService.GetString("Analysis.NoConflicts", "Keine Dubletten oder Namenskonflikte gefunden.")
            : _localizationService.Format("Analysis.SummaryFormat", FontConflictGroups.Count);

        // The texts for the selected font are updated last, once all badges and groups are in
        // place.
        UpdateSelectedFontConflictTexts();
    }

    private void AddExactDuplicateGroups(IReadOnlyCollection<FontFileInfo> fonts)
    {
        // Files are grouped by SHA-256 hash, ignoring case, and only hashes shared by at least two
        // files form a group. Fonts without a hash are skipped.
        IEnumerable<IGrouping<string, FontFileInfo>> groups = fonts
            .Where(font => !string.IsNullOrWhiteSpace(font.Sha256Hash))
            .GroupBy(font => font.Sha256Hash, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() > 1);

        foreach (IGrouping<string, FontFileInfo> group in groups)
        {
            // Members are sorted by display name and then path, so the first member's name becomes
            // the group's label. For example, three identical files give one Info group with three
            // members, and each gets a "Duplikat" badge.
            FontFileInfo[] members = group
                .OrderBy(font => font.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(font => font.FilePath, StringComparer.CurrentCultureIgnoreCase)
                .ToArray();

            foreach (FontFileInfo font in members)
            {
                AddConflictBadge(
                    font,
                    "Analysis.Badge.Duplicate",
                    "Duplikat",
                    FontConflictSeverity.Info);
            }

            AddAnalysisGroup(
                _localizationService.GetString("Analysis.Kind.Duplicate", "Datei-Dublette"),
                FontConflictSeverity.Info,
                members[0].DisplayName,
                _localizationService.Format("Analysis.DuplicateSummaryFormat", members.Length),
                members);
        }
    }

    private void AddPostScriptConflictGroups(IReadOnlyCollection<FontFileInfo> fonts)
    {
        // Only PostScript names shared by files with more than one distinct hash count, and groups
        // whose normalized key is null are dropped. Byte-identical copies with the same name are
        // left to the duplicate groups. Two identical files plus one different file still form a
        // single group of three.
        IEnumerable<IGrouping<string, FontFileInfo>> groups = fonts
            .Where(font => !string.IsNullOrWhiteSpace(font.PostScriptName))
            .GroupBy(font => NormalizeFontIdentity(font.PostScriptName), StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Key is not null && group.Count() > 1 && CountDistinctHashes(group) > 1);

        foreach (IGrouping<string, FontFileInfo> group in groups)
        {
            // Installed fonts are placed first, so when one exists, the group label is taken from
            // an installed font's PostScript name.
            FontFileInfo[] members = group
                .OrderByDescending(font => font.IsInstalled)
                .ThenBy(font => font.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToArray();

            foreach (FontFileInfo font in members)
            {
                AddConflictBadge(
                    font,
                    "Analysis.Badge.PostScript",
                    "PS-Konflikt",
                    FontConflictSeverity.Critical);
            }

            AddAnalysisGroup(
                _localizationService.GetString("Analysis.Kind.PostScript", "PostScript-Konflikt"),
                FontConflictSeverity.Critical,
                members[0].PostScriptName,
                _localizationService.Format("Analysis.PostScriptSummaryFormat", members.Length),
                members);
        }
    }
}
