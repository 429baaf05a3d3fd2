/*
 * Turns service data into view state for the main window. Coverage results become localized
 * summary and missing-glyph text, and flat folder rows become a tree with per-folder counts of
 * assigned fonts. The loaded fonts in _allFonts are narrowed into Fonts by folder, source,
 * activation, assignment and search text. Folder counts and filters both read _allFonts, and the
 * assignment filter reads FolderBadges, so fonts and badges must be loaded before either is
 * computed. Folder coverage states are kept in _folderCoverageStatuses so they survive each
 * rebuild of the folder nodes.
 */
using System.IO;
using FontWerk.Models;
using FontWerk.Services;

namespace FontWerk.ViewModels;

public partial class MainViewModel
{
    /// <summary>
    /// Every branch ends with the status bar showing the same text as the coverage summary; a
    /// failed check also clears any missing-glyph text left from an earlier check.
    /// </summary>
    private void ApplyCoverageResult(FontCoverageResult result, string scopeName)
    {
        if (!result.Succeeded)
        {
            CoverageSummaryText = _localizationService.Format("Coverage.FailedFormat", result.ErrorMessage);
            CoverageMissingText = string.Empty;
            StatusText = CoverageSummaryText;
            return;
        }

        if (result.IsComplete)
        {
            CoverageSummaryText = _localizationService.Format(
                "Coverage.CompleteFormat",
                scopeName,
                result.SupportedCount,
                result.RequiredCount,
                result.CoveragePercent);
            CoverageMissingText = string.Empty;
        }
        else
        {
            CoverageSummaryText = _localizationService.Format(
                "Coverage.IncompleteFormat",
                scopeName,
                result.SupportedCount,
                result.RequiredCount,
                result.CoveragePercent);
            // Only an incomplete result lists the missing glyphs; the complete and failed branches
            // blank this text.
            CoverageMissingText = FormatMissingGlyphs(result.MissingGlyphs);
        }

        StatusText = CoverageSummaryText;
    }

    /// <summary>
    /// Lists at most 80 glyphs, each as its display text followed by its Unicode notation. For
    /// example, 95 missing glyphs give 80 entries plus a localized suffix reporting the other 15.
    /// </summary>
    private string FormatMissingGlyphs(IReadOnlyList<MissingGlyphInfo> missingGlyphs)
    {
        if (missingGlyphs.Count == 0)
        {
            return string.Empty;
        }

        var prefix = _localizationService.GetString("Coverage.MissingPrefix", "Fehlende Zeichen:");
        var text = prefix + " " + string.Join(", ", missingGlyphs.Take(80).Select(glyph => glyph.DisplayText + " " + glyph.UnicodeNotation));
        // Zero or negative when 80 or fewer glyphs are missing, so no suffix is added.
        var remaining = missingGlyphs.Count - 80;
        if (remaining > 0)
        {
            text += " " + _localizationService.Format("Coverage.MissingMoreFormat", remaining);
        }

        return text;
    }

    private void ResetCoverageResult()
    {
        // While a check is running the reset is skipped, so the placeholder text never replaces a
        // result that is being produced.
        if (IsCoverageBusy)
        {
            return;
        }

        CoverageSummaryText = _localizationService.GetString("Coverage.NotChecked", "Noch nicht geprüft.");
        CoverageMissingText = string.Empty;
    }

    /// <summary>
    /// With false, only the summary text and the result list are reset and the colored folder
    /// markers stay. With true, the stored states and every node in the tree also go back to
    /// NotChecked.
    /// </summary>
    private void ResetFolderCoverageResult(bool clearFolderStatuses)
    {
        if (IsCoverageBusy)
        {
            return;
        }

        FolderCoverageSummaryText = _localizationService.GetString("Coverage.Folder.NotChecked", "Noch keine Projektprüfung durchgeführt.");
        FolderCoverageResults.Clear();

        if (!clearFolderStatuses)
        {
            return;
        }

        // The dictionary has to be cleared too, because LoadFoldersAsync restores each node's
        // status from it when the tree is rebuilt.
        _folderCoverageStatuses.Clear();
        foreach (var folder in EnumerateFolders(FontFolders))
        {
            folder.CoverageStatus = FolderCoverageStatus.NotChecked;
        }
    }

    private void SetFolderCoverageStatus(long folderId, FolderCoverageStatus status)
    {
        // The state is stored even when no node is found, so it still appears on that folder after
        // the next LoadFoldersAsync.
        _folderCoverageStatuses[folderId] = status;
        var folder = FindFolderNodeById(folderId);
        if (folder is not null)
        {
            folder.CoverageStatus = status;
        }
    }

    private FontFolderViewModel? FindFolderNodeById(long folderId)
    {
        // Linear depth-first search over the whole tree that returns the first node with a
        // matching Id, or null.
        return EnumerateFolders(FontFolders)
            .FirstOrDefault(folder => folder.Id == folderId);
    }

    /// <summary>
    /// Lazy pre-order walk: each folder is yielded before its descendants. The recursion goes as
    /// deep as the tree.
    /// </summary>
    private static IEnumerable<FontFolderViewModel> EnumerateFolders(IEnumerable<FontFolderViewModel> folders)
    {
        foreach (var folder in folders)
        {
            yield return folder;

            foreach (var child in EnumerateFolders(folder.Children))
            {
                yield return child;
            }
        }
    }

    private async Task LoadFoldersAsync(long? selectedFolderId = null)
    {
        // The tree is rebuilt from scratch, so existing folder view models are discarded and the
        // selection is set again at the end.
        var folders = await _fontLibraryService.GetFoldersAsync();
        var availableAssignmentCounts = await GetAvailableFolderAssignmentCountsAsync();
        // The "all fonts" entry has a null Id; RefreshSelectedFolderFilterAsync treats a null Id
        // as no folder restriction.
        var allFontsFolder = new FontFolderViewModel(
            null,
            _localizationService.GetString("Folders.AllFonts", "Alle Schriften"),
            null,
            null,
            false,
            false,
            "",
            "",
            "",
            "",
            "",
            "");
        // All nodes are created before any linking, so a child can be attached even when its
        // parent sorts later. Duplicate folder Ids would make ToDictionary throw.
        var folderMap = folders.ToDictionary(folder => folder.Id, folder => new FontFolderViewModel(
            folder.Id,
            folder.Name,
            folder.ParentId,
            folder.ColorHex,
            folder.AutoActivate,
            folder.ActivationSetActive,
            folder.ProjectName,
            folder.CustomerName,
            folder.Languages,
            folder.Notes,
            folder.CreatedUtc,
            folder.UpdatedUtc)
        {
            AssignedFontCount = availableAssignmentCounts.GetValueOrDefault(folder.Id),
            CoverageStatus = _folderCoverageStatuses.TryGetValue(folder.Id, out var status) ? status : FolderCoverageStatus.NotChecked
        });

        FontFolders.Clear();
        // The "all fonts" entry always stays the first root.
        FontFolders.Add(allFontsFolder);
        // Children are appended in this order, so SortOrder and then the name set the order within
        // every parent. A folder whose parent Id is not in the map is shown as a root instead of
        // being dropped.
        foreach (var folder in folders.OrderBy(f => f.SortOrder).ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            var node = folderMap[folder.Id];
            if (folder.ParentId is { } parentId && folderMap.TryGetValue(parentId, out var parent))
            {
                parent.Children.Add(node);
            }
            else
            {
                FontFolders.Add(node);
            }
        }

        // Falls back to the first root, the "all fonts" entry, when no Id is given or the folder
        // no longer exists.
        var selected = selectedFolderId is { } folderId && folderMap.TryGetValue(folderId, out var found) ? found : FontFolders.FirstOrDefault();
        if (selected is not null)
        {
            selected.IsSelected = true;
        }

        SelectedFontFolder = selected;
    }

    /// <summary>
    /// Counts distinct loaded font files per folder; assignments for files that are not in
    /// _allFonts are ignored. For example, file A assigned to folders 3, 3 and 5 plus file B
    /// assigned to 3 gives {3: 2, 5: 1}. With no fonts loaded, every folder count comes out as 0.
    /// </summary>
    private async Task<IReadOnlyDictionary<long, int>> GetAvailableFolderAssignmentCountsAsync()
    {
        if (_allFonts.Count == 0)
        {
            return new Dictionary<long, int>();
        }

        var assignmentsByPath = await _fontLibraryService.GetFolderAssignmentsByFontPathAsync();
        var counts = new Dictionary<long, int>();
        // Paths are de-duplicated case-insensitively so the same file listed twice counts only
        // once.
        foreach (var filePath in _allFonts.Select(font => font.FilePath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!assignmentsByPath.TryGetValue(filePath, out var assignedFolders))
            {
                continue;
            }

            foreach (var folderId in assignedFolders.Select(folder => folder.Id).Distinct())
            {
                counts[folderId] = counts.GetValueOrDefault(folderId) + 1;
            }
        }

        return counts;
    }

    private async Task RefreshFolderAssignmentBadgesAsync()
    {
        var assignmentsByPath = await _fontLibraryService.GetFolderAssignmentsByFontPathAsync();
        foreach (var font in _allFonts)
        {
            // Badges are cleared first, so removed assignments disappear. Fonts without an entry
            // end up with no badges, and the assignment filter treats them as unassigned.
            font.FolderBadges.Clear();
            if (!assignmentsByPath.TryGetValue(font.FilePath, out var assignedFolders))
            {
                continue;
            }

            // Badges follow the same SortOrder-then-name order as the folder tree.
            foreach (var folder in assignedFolders.OrderBy(f => f.SortOrder).ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                font.FolderBadges.Add(new FontFolderAssignmentBadge
                {
                    Name = folder.Name,
                    ColorHex = folder.ColorHex
                });
            }
        }
    }

    private async Task RefreshSelectedFolderFilterAsync()
    {
        // No selection, or the "all fonts" entry with its null Id, leaves the path set null,
        // meaning no folder restriction.
        if (SelectedFontFolder?.Id is { } folderId)
        {
            _selectedFolderFontPaths = await _fontLibraryService.GetFontPathsForFolderAsync(folderId);
        }
        else
        {
            _selectedFolderFontPaths = null;
        }

        ApplyFilter();
    }

    private void ApplyFilter()
    {
        // The selected path is captured before Fonts is cleared so the same font can be reselected
        // by path afterward.
        var selectedPath = SelectedFont?.FilePath;
        // The filters are chained in order: folder, source, activation, assignment, then search
        // text.
        IEnumerable<FontFileInfo> filtered = _allFonts;
        if (_selectedFolderFontPaths is not null)
        {
            filtered = filtered.Where(f => _selectedFolderFontPaths.Contains(f.FilePath));
        }

        filtered = ApplySourceFilter(filtered);
        filtered = ApplyActivationFilter(filtered);
        filtered = ApplyAssignmentFilter(filtered);

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // A font matches when any one of these six fields contains the search text, compared
            // culture-aware and ignoring case.
            filtered = filtered.Where(f =>
                Contains(f.DisplayName, SearchText) ||
                Contains(f.FamilyName, SearchText) ||
                Contains(f.FaceName, SearchText) ||
                Contains(f.PostScriptName, SearchText) ||
                Contains(f.Version, SearchText) ||
                Contains(f.FileName, SearchText));
        }

        // Runs the lazy chain once, before Fonts is touched.
        var list = filtered.ToList();
        Fonts.Clear();
        foreach (var font in list)
        {
            Fonts.Add(font);
        }

        // Reselects the previous font by case-insensitive path, or else takes the first font. An
        // empty result leaves SelectedFont null.
        SelectedFont = string.IsNullOrWhiteSpace(selectedPath)
            ? Fonts.FirstOrDefault()
            : Fonts.FirstOrDefault(f => string.Equals(f.FilePath, selectedPath, StringComparison.OrdinalIgnoreCase))
              ?? Fonts.FirstOrDefault();
    }

    private IEnumerable<FontFileInfo> ApplySourceFilter(IEnumerable<FontFileInfo> fonts)
    {
        // No selection, the "all" option or an unknown Id lets every font through.
        return SelectedSourceFilter?.Id switch
        {
            SourceFilterWindows => fonts.Where(font => font.SourceKind == FontSourceKind.WindowsFonts),
            SourceFilterUser => fonts.Where(font => font.SourceKind == FontSourceKind.UserFonts),
            SourceFilterExternal => fonts.Where(font => font.SourceKind == FontSourceKind.ExternalFolder),
            _ => fonts
        };
    }

    private IEnumerable<FontFileInfo> ApplyActivationFilter(IEnumerable<FontFileInfo> fonts)
    {
        return SelectedActivationFilter?.Id switch
        {
            ActivationFilterAvailable => fonts.Where(font => font.IsAvailableToWindows),
            ActivationFilterNotAvailable => fonts.Where(font => !font.IsAvailableToWindows),
            ActivationFilterTemporaryActive => fonts.Where(font => font.IsTemporarilyActive),
            ActivationFilterTemporaryInactive => fonts.Where(font => font.CanBeTemporarilyActivated && !font.IsTemporarilyActive),
            _ => fonts
        };
    }

    private IEnumerable<FontFileInfo> ApplyAssignmentFilter(IEnumerable<FontFileInfo> fonts)
    {
        // Depends on FolderBadges, so the result reflects the last
        // RefreshFolderAssignmentBadgesAsync.
        return SelectedAssignmentFilter?.Id switch
        {
            AssignmentFilterAssigned => fonts.Where(font => font.FolderBadges.Count > 0),
            AssignmentFilterUnassigned => fonts.Where(font => font.FolderBadges.Count == 0),
            _ => fonts
        };
    }

    private void ShowOperationError(string titleKey, string fallbackTitle, string messageKey, string fallbackMessageFormat, Exception exception, params object[] messageArguments)
    {
        // The exception message is always appended as the last format argument. For example,
        // arguments ("a.ttf") become {0} = a.ttf and {1} = the exception message.
        var arguments = messageArguments.Concat([exception.Message]).ToArray();
        var message = _localizationService.Format(messageKey, arguments);
        // When Format returns the key unchanged, the fallback format is used with the same
        // arguments.
        if (string.Equals(message, messageKey, StringComparison.Ordinal))
        {
            message = string.Format(System.Globalization.CultureInfo.CurrentCulture, fallbackMessageFormat, arguments);
        }

        // The message goes to the status bar, the log and an error dialog, in that order.
        StatusText = message;
        ApplicationLog.Error(message, exception);
        _dialogService.ShowError(_localizationService.GetString(titleKey, fallbackTitle), message);
    }

    private static string CreateUniqueDestinationPath(string targetFolder, string fileName)
    {
        var destinationPath = Path.Combine(targetFolder, fileName);
        if (!File.Exists(destinationPath))
        {
            return destinationPath;
        }

        // Tries numbered names starting at 2. For example, if Sans.ttf exists, Sans_2.ttf,
        // Sans_3.ttf and so on are tried until the first free name.
        var name = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        var index = 2;

        do
        {
            destinationPath = Path.Combine(targetFolder, $"{name}_{index}{extension}");
            index++;
        }
        while (File.Exists(destinationPath));

        return destinationPath;
    }

    private FontFileInfo? FindFontByPath(string filePath)
    {
        // Linear, case-insensitive lookup that returns null when the path is not among the loaded
        // fonts.
        return _allFonts.FirstOrDefault(font =>
            string.Equals(font.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
    }

    private static FontFileInfo CreateUnavailableFontPlaceholder(string filePath)
    {
        // Used for a path that is not among the loaded fonts. If the path has no file-name part,
        // the full path is shown instead, and the entry is classed as an external font with an
        // error set.
        return new FontFileInfo
        {
            FilePath = filePath,
            DisplayName = string.IsNullOrWhiteSpace(Path.GetFileName(filePath)) ? filePath : Path.GetFileName(filePath),
            FamilyName = string.Empty,
            FaceName = string.Empty,
            SourceKind = FontSourceKind.ExternalFolder,
            Error = "Schriftdatei nicht verfügbar."
        };
    }

    private static bool Contains(string value, string searchText)
    {
        return value.Contains(searchText, StringComparison.CurrentCultureIgnoreCase);
    }

    private void ReloadFilterOptions()
    {
        // Ids are captured before the lists are cleared, so the previous choices can be selected
        // again after the labels are rebuilt.
        var selectedSourceId = SelectedSourceFilter?.Id ?? FilterAll;
        var selectedActivationId = SelectedActivationFilter?.Id ?? FilterAll;
        var selectedAssignmentId = SelectedAssignmentFilter?.Id ?? FilterAll;

        SourceFilterOptions.Clear();
        SourceFilterOptions.Add(CreateFilterOption(FilterAll, "Filters.All", "Alle"));
        SourceFilterOptions.Add(CreateFilterOption(SourceFilterWindows, "Font.Source.WindowsFonts", "Windows-Schrift"));
        SourceFilterOptions.Add(CreateFilterOption(SourceFilterUser, "Font.Source.UserFonts", "Benutzer-Schrift"));
        SourceFilterOptions.Add(CreateFilterOption(SourceFilterExternal, "Font.Source.ExternalFolder", "Externe Schrift"));

        ActivationFilterOptions.Clear();
        ActivationFilterOptions.Add(CreateFilterOption(FilterAll, "Filters.All", "Alle"));
        ActivationFilterOptions.Add(CreateFilterOption(ActivationFilterAvailable, "Filters.Activation.Available", "In Windows verfügbar"));
        ActivationFilterOptions.Add(CreateFilterOption(ActivationFilterNotAvailable, "Filters.Activation.NotAvailable", "Nicht verfügbar"));
        ActivationFilterOptions.Add(CreateFilterOption(ActivationFilterTemporaryActive, "Filters.Activation.TemporaryActive", "Temporär aktiv"));
        ActivationFilterOptions.Add(CreateFilterOption(ActivationFilterTemporaryInactive, "Filters.Activation.TemporaryInactive", "Temporär inaktiv"));

        AssignmentFilterOptions.Clear();
        AssignmentFilterOptions.Add(CreateFilterOption(FilterAll, "Filters.All", "Alle"));
        AssignmentFilterOptions.Add(CreateFilterOption(AssignmentFilterAssigned, "Filters.Assignment.Assigned", "Zugeordnet"));
        AssignmentFilterOptions.Add(CreateFilterOption(AssignmentFilterUnassigned, "Filters.Assignment.Unassigned", "Nicht zugeordnet"));

        // Each list falls back to its first option, "all", when the previous Id is missing.
        SelectedSourceFilter = SourceFilterOptions.FirstOrDefault(option => option.Id == selectedSourceId)
                               ?? SourceFilterOptions.FirstOrDefault();
        SelectedActivationFilter = ActivationFilterOptions.FirstOrDefault(option => option.Id == selectedActivationId)
                                   ?? ActivationFilterOptions.FirstOrDefault();
        SelectedAssignmentFilter = AssignmentFilterOptions.FirstOrDefault(option => option.Id == selectedAssignmentId)
                                   ?? AssignmentFilterOptions.FirstOrDefault();
    }

    private FontFilterOption CreateFilterOption(string id, string resourceKey, string fallback) => new()
    {
        Id = id,
        DisplayName = _localizationService.GetString(resourceKey, fallback)
    };

    /// <summary>
    /// The flag is true only while the value is set and is reset in finally even if a handler
    /// throws. Zero or negative becomes 28, and the result is clamped to 12–72; for example, 100
    /// becomes 72 and 8 becomes 12.
    /// </summary>
    private void InitializeSpecimenFontSize(double savedFontSize)
    {
        _isInitializingSpecimenFontSize = true;
        try
        {
            SpecimenFontSize = Math.Clamp(savedFontSize <= 0 ? 28d : savedFontSize, 12d, 72d);
            OnPropertyChanged(nameof(SpecimenFontSizeText));
            OnPropertyChanged(nameof(SpecimenSheet));
        }
        finally
        {
            _isInitializingSpecimenFontSize = false;
        }
    }

    private void InitializeSpecimenSampleText(string? savedSampleText)
    {
        _isInitializingSpecimenSampleText = true;
        try
        {
            // Only null falls back to the default text, so a saved empty string is kept. The
            // result is written back to the settings.
            SpecimenSampleText = savedSampleText ?? GetDefaultSpecimenSampleText();
            _settings.SpecimenSampleText = SpecimenSampleText;
            OnPropertyChanged(nameof(SpecimenSheet));
        }
        finally
        {
            _isInitializingSpecimenSampleText = false;
        }
    }

    private SpecimenSheetSnapshot CreateSpecimenSheetPlaceholderSnapshot()
    {
        // The snapshot carries only the font name and the default PDF file name, with a localized
        // label when no font is selected.
        return new SpecimenSheetSnapshot
        {
            FontName = SelectedFont?.DisplayName ?? _localizationService.GetString("SpecimenSheet.NoFontSelected", "Keine Schrift ausgewählt"),
            DefaultPdfFileName = CreateSpecimenPdfFileName()
        };
    }
}
