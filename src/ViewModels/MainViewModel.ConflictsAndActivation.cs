/*
 * Builds the duplicate and conflict analysis for the font list, drives temporary activation and
 * deactivation, and supplies the predicates that enable the commands. Name and version conflicts
 * group fonts by a normalized family and face key. Each file in a group gets a badge, and a
 * FontConflictAnalysisGroup is appended to FontConflictGroups, which
 * UpdateSelectedFontConflictTexts later reads for the selected font. Activation and deactivation
 * go through the activation service, save or remove persisted requests in the library service, and
 * end with RefreshActivationBindings. That method re-syncs each font's active flag from the
 * service and re-evaluates the commands. Deactivation leaves a font loaded while a persisted
 * request, an auto-activated folder or an active activation set still lists its path.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using FontWerk.Models;

namespace FontWerk.ViewModels;

/// <summary>
/// Steuert Fensterzustand, Schriftenliste, Vorschau und Ordnerverwaltung.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// A group is reported only when it has at least two files and those files have at least two
    /// distinct hashes. Two copies with the same hash are therefore not flagged as a name conflict,
    /// while Bold files with different content in the Windows folder and in an external folder are.
    /// Fonts without a family name get no key and are skipped.
    /// </summary>
    private void AddNameConflictGroups(IReadOnlyCollection<FontFileInfo> fonts)
    {
        // Schriften werden nur zusammengefasst, wenn mehrere Dateien dieselbe Grundschrift und denselben Schnitt melden.
        var groups = fonts
            .Select(font => new { Font = font, Key = GetFamilyFaceKey(font) })
            .Where(item => item.Key is not null)
            .GroupBy(item => item.Key!, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() > 1 && CountDistinctHashes(group.Select(item => item.Font)) > 1);

        foreach (var group in groups)
        {
            // Installed fonts sort first because true sorts above false in a descending order, so
            // files[0], which becomes the group title, is an installed font whenever the group
            // contains one.
            var files = group
                .Select(item => item.Font)
                .OrderByDescending(font => font.IsInstalled)
                .ThenBy(font => font.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToArray();

            // AddConflictBadge skips a badge whose text is already present, so repeated analysis
            // runs do not stack identical badges.
            foreach (var font in files)
            {
                AddConflictBadge(font, "Analysis.Badge.NameConflict", "Namenskonflikt", FontConflictSeverity.Warning);
            }

            AddAnalysisGroup(
                _localizationService.GetString("Analysis.Kind.NameConflict", "Namenskonflikt"),
                FontConflictSeverity.Warning,
                files[0].DisplayName,
                _localizationService.Format("Analysis.NameConflictSummaryFormat", files.Length),
                files);
        }
    }

    /// <summary>
    /// Only non-blank, trimmed versions count toward the distinct check, but files with blank
    /// versions stay in the group. Versions "1.0", " 1.0 " and empty give one distinct value and no
    /// conflict, while "1.0" and "2.0" give two. Hashes are not compared here, so the same file can
    /// receive both a name and a version badge.
    /// </summary>
    private void AddVersionConflictGroups(IReadOnlyCollection<FontFileInfo> fonts)
    {
        // Für die Analyse interessieren unterschiedliche Versionen gleicher Schnitte.
        var groups = fonts
            .Select(font => new { Font = font, Key = GetFamilyFaceKey(font) })
            .Where(item => item.Key is not null)
            .GroupBy(item => item.Key!, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() > 1
                && group.Select(item => NormalizeVersion(item.Font.Version))
                    .Where(version => !string.IsNullOrWhiteSpace(version))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Count() > 1);

        foreach (var group in groups)
        {
            // The raw version strings are sorted as text, not as numbers, so "10.0" comes before
            // "9.0", and the first entry supplies the group title.
            var files = group
                .Select(item => item.Font)
                .OrderBy(font => font.Version, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(font => font.FilePath, StringComparer.CurrentCultureIgnoreCase)
                .ToArray();

            foreach (var font in files)
            {
                AddConflictBadge(font, "Analysis.Badge.Version", "Versionen", FontConflictSeverity.Warning);
            }

            AddAnalysisGroup(
                _localizationService.GetString("Analysis.Kind.Version", "Versionsunterschied"),
                FontConflictSeverity.Warning,
                files[0].DisplayName,
                _localizationService.Format("Analysis.VersionSummaryFormat", files.Length),
                files);
        }
    }

    /// <summary>
    /// A blank title falls back to the kind name, so every group shows a heading.
    /// </summary>
    private void AddAnalysisGroup(
        string kindName,
        FontConflictSeverity severity,
        string title,
        string summary,
        IReadOnlyCollection<FontFileInfo> files)
    {
        var group = new FontConflictAnalysisGroup
        {
            KindName = kindName,
            Severity = severity,
            Title = string.IsNullOrWhiteSpace(title) ? kindName : title,
            Summary = summary
        };

        foreach (var font in files)
        {
            group.Files.Add(CreateConflictFileItem(font));
        }

        FontConflictGroups.Add(group);
    }

    private FontConflictAnalysisFileItem CreateConflictFileItem(FontFileInfo font)
    {
        // Only external-folder fonts can be removed from the analysis list; Windows and user fonts
        // get the tooltip that points to Windows instead.
        var canRemove = font.SourceKind == FontSourceKind.ExternalFolder;
        return new FontConflictAnalysisFileItem
        {
            DisplayName = font.DisplayName,
            SourceName = GetLocalizedSourceName(font.SourceKind),
            FileName = font.FileName,
            FilePath = font.FilePath,
            SourceKind = font.SourceKind,
            CanRemove = canRemove,
            RemoveTooltip = canRemove
                ? _localizationService.GetString("Analysis.RemoveExternalTooltip", "Externe Schriftdatei dauerhaft entfernen")
                : _localizationService.GetString("Analysis.RemoveInstalledTooltip", "Installierte Windows- und Benutzer-Schriften müssen über Windows entfernt werden"),
            Version = string.IsNullOrWhiteSpace(font.Version) ? "-" : font.Version,
            PostScriptName = string.IsNullOrWhiteSpace(font.PostScriptName) ? "-" : font.PostScriptName,
            Sha256Hash = font.Sha256Hash
        };
    }

    /// <summary>
    /// Duplicates are detected by the localized badge text, compared case-insensitively, not by
    /// severity, so a second badge with the same text is ignored even if its severity differs.
    /// </summary>
    private void AddConflictBadge(FontFileInfo font, string resourceKey, string fallback, FontConflictSeverity severity)
    {
        var text = _localizationService.GetString(resourceKey, fallback);
        if (font.ConflictBadges.Any(badge => string.Equals(badge.Text, text, StringComparison.CurrentCultureIgnoreCase)))
        {
            return;
        }

        font.ConflictBadges.Add(new FontConflictBadge
        {
            Text = text,
            Severity = severity
        });
    }

    private void UpdateSelectedFontConflictTexts()
    {
        if (SelectedFont is null)
        {
            SelectedFontConflictSummaryText = _localizationService.GetString("Analysis.NoFontSelected", "Keine Schrift ausgewählt.");
            SelectedFontConflictDetailsText = string.Empty;
            return;
        }

        // Groups are matched to the selection by file path, ignoring case, so the same file
        // reached through different path casing still matches. For a font in one name group and
        // one version group, the summary reports 2 and the details contain two lines.
        var selectedGroups = FontConflictGroups
            .Where(group => group.Files.Any(file => string.Equals(file.FilePath, SelectedFont.FilePath, StringComparison.OrdinalIgnoreCase)))
            .ToArray();

        if (selectedGroups.Length == 0)
        {
            SelectedFontConflictSummaryText = _localizationService.GetString("Analysis.Selected.NoConflicts", "Für diese Schrift wurden keine Dubletten oder Konflikte gefunden.");
            SelectedFontConflictDetailsText = string.Empty;
            return;
        }

        SelectedFontConflictSummaryText = _localizationService.Format("Analysis.Selected.SummaryFormat", selectedGroups.Length);
        SelectedFontConflictDetailsText = string.Join(
            Environment.NewLine,
            selectedGroups.Select(group => $"{group.SeverityGlyph} {group.KindName}: {group.Summary}"));
    }

    /// <summary>
    /// When a file has no hash, its path stands in for it, so two unhashed files at different paths
    /// count as two distinct contents and keep a group eligible.
    /// </summary>
    private static int CountDistinctHashes(IEnumerable<FontFileInfo> fonts)
    {
        return fonts
            .Select(font => string.IsNullOrWhiteSpace(font.Sha256Hash) ? font.FilePath : font.Sha256Hash)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Count();
    }

    /// <summary>
    /// The family comes from FamilyName, falling back to Win32FamilyName. The face comes from
    /// FaceName, then Win32FaceName, then Style, defaulting to "regular". "Open Sans" with
    /// "Semi-Bold" yields "OPENSANS|SEMIBOLD". The lowercase default still groups with a normalized
    /// "REGULAR" because the callers group with an ignore-case comparer.
    /// </summary>
    private static string? GetFamilyFaceKey(FontFileInfo font)
    {
        var family = NormalizeFontIdentity(FirstNonEmpty(font.FamilyName, font.Win32FamilyName));
        // FirstNonEmpty returns an empty string when every candidate is blank, and normalizing
        // that gives null, so such fonts have no key.
        if (family is null)
        {
            return null;
        }

        var face = NormalizeFontIdentity(FirstNonEmpty(font.FaceName, font.Win32FaceName, font.Style)) ?? "regular";
        return $"{family}|{face}";
    }

    /// <summary>
    /// Blank versions become empty strings so that the version check can filter them out; other
    /// values are only trimmed.
    /// </summary>
    private static string NormalizeVersion(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
    }

    private static string FirstNonEmpty(params string?[] values)
    {
        return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value))?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Runs only when the startup setting is on. It merges persisted requests, auto-activate folder
    /// paths and active set paths, drops blanks and removes duplicate paths regardless of case.
    /// Fonts are activated directly through the service inside the progress dialog, so no requests
    /// are saved and the status line only reports success and error counts.
    /// </summary>
    private async Task RestoreStartupActivationsAsync()
    {
        if (!_settings.ReactivateTemporaryFontsOnStartup)
        {
            return;
        }

        var requestedPaths = await _fontLibraryService.GetRequestedActivationFontPathsAsync();
        var autoFolderPaths = await _fontLibraryService.GetAutoActivateFontPathsAsync();
        var activeSetPaths = await _fontLibraryService.GetActiveActivationSetFontPathsAsync();
        var paths = requestedPaths
            .Concat(autoFolderPaths)
            .Concat(activeSetPaths)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        if (paths.Length == 0)
        {
            return;
        }

        var results = await _dialogService.ShowFontActivationProgressAsync(
            _localizationService.GetString("ActivationProgress.StartupTitle", "Temporäre Schriften werden aktiviert"),
            _localizationService.GetString("ActivationProgress.StartupMessage", "FontWerk stellt die für den Programmstart vorgemerkten Schriften wieder her. Bitte warten Sie."),
            progress => _fontActivationService.ActivateFontsAsync(paths, progress));
        var successCount = results.Count(result => result.Succeeded);
        // Every result that did not succeed counts as an error, so the two counts always add up to
        // the number of paths.
        var errorCount = results.Count - successCount;
        StatusText = _localizationService.Format("Status.StartupActivationFinishedFormat", successCount, errorCount);
    }

    /// <summary>
    /// An installed font counts as a success without doing anything. A font that cannot be
    /// activated returns false. The conflict warning dialog appears only when checkWarnings is set,
    /// and declining it aborts with false.
    /// </summary>
    private async Task<bool> ActivateFontAsync(FontFileInfo font, bool persistRequest, bool suppressStatus = false, bool checkWarnings = false)
    {
        if (font.IsInstalled)
        {
            if (!suppressStatus)
            {
                StatusText = _localizationService.Format("Status.FontAlreadyInstalledFormat", font.DisplayName);
            }
            return true;
        }

        if (!font.CanBeTemporarilyActivated)
        {
            if (!suppressStatus)
            {
                StatusText = _localizationService.Format("Status.FontCannotBeActivatedFormat", font.DisplayName);
            }
            return false;
        }

        if (checkWarnings && !ConfirmActivationWarnings([font]))
        {
            return false;
        }

        var result = await _fontActivationService.ActivateFontAsync(font.FilePath);
        // The service's error message is stored even on success, which replaces any earlier error
        // on the font.
        font.ActivationError = result.ErrorMessage;

        if (!result.Succeeded)
        {
            if (!suppressStatus)
            {
                StatusText = _localizationService.Format("Status.FontActivationFailedFormat", font.DisplayName, result.ErrorMessage);
            }
            RefreshActivationBindings();
            return false;
        }

        // The request is persisted only after the service call succeeds, so a failed activation is
        // never restored at the next start.
        font.IsTemporarilyActive = true;
        if (persistRequest)
        {
            await _fontLibraryService.SaveRequestedActivationAsync(font);
        }
        if (!suppressStatus)
        {
            StatusText = _localizationService.Format("Status.FontActivatedFormat", font.DisplayName);
        }
        RefreshActivationBindings();
        return true;
    }

    /// <summary>
    /// Installed fonts cannot be unloaded and return false. Returning true while the font stays
    /// loaded signals that the request was handled and the font is still needed elsewhere.
    /// </summary>
    private async Task<bool> DeactivateFontAsync(FontFileInfo font, bool removePersistedRequest, bool suppressStatus = false, bool respectSharedActivation = true)
    {
        if (font.IsInstalled)
        {
            if (!suppressStatus)
            {
                StatusText = _localizationService.Format("Status.FontInstalledCannotDeactivateFormat", font.DisplayName);
            }
            return false;
        }

        // The font's own request is removed before the shared check; otherwise
        // GetRequiredActivationPathsAsync would still find that request and the font could never
        // be deactivated.
        if (removePersistedRequest)
        {
            await _fontLibraryService.RemoveRequestedActivationAsync(font.FilePath);
        }

        if (respectSharedActivation)
        {
            var requiredPaths = await GetRequiredActivationPathsAsync();
            if (requiredPaths.Contains(font.FilePath))
            {
                if (!suppressStatus)
                {
                    StatusText = _localizationService.Format("Status.FontKeptActiveSharedFormat", font.DisplayName);
                }
                RefreshActivationBindings();
                return true;
            }
        }

        var result = await _fontActivationService.DeactivateFontAsync(font.FilePath);
        font.ActivationError = result.ErrorMessage;
        // The flag is cleared whatever the result, but RefreshActivationBindings then recomputes
        // it from the service's active paths.
        font.IsTemporarilyActive = false;
        if (!suppressStatus)
        {
            StatusText = result.Succeeded
                ? _localizationService.Format("Status.FontDeactivatedFormat", font.DisplayName)
                : _localizationService.Format("Status.FontDeactivationFailedFormat", font.DisplayName, result.ErrorMessage);
        }
        RefreshActivationBindings();
        return result.Succeeded;
    }

    /// <summary>
    /// Collects the same three sources used at startup into a case-insensitive set, so Contains
    /// matches paths regardless of casing.
    /// </summary>
    private async Task<HashSet<string>> GetRequiredActivationPathsAsync()
    {
        var requestedPaths = await _fontLibraryService.GetRequestedActivationFontPathsAsync();
        var autoFolderPaths = await _fontLibraryService.GetAutoActivateFontPathsAsync();
        var activeSetPaths = await _fontLibraryService.GetActiveActivationSetFontPathsAsync();

        return requestedPaths
            .Concat(autoFolderPaths)
            .Concat(activeSetPaths)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Warnings are de-duplicated ignoring case and capped at 12 so the dialog stays readable. With
    /// no warnings the dialog is skipped and activation proceeds.
    /// </summary>
    private bool ConfirmActivationWarnings(IReadOnlyCollection<FontFileInfo> fonts)
    {
        var warnings = fonts
            .SelectMany(GetActivationConflictWarnings)
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .Take(12)
            .ToArray();
        if (warnings.Length == 0)
        {
            return true;
        }

        var title = _localizationService.GetString("Font.Activation.ConflictTitle", "Mögliche Schriftkonflikte");
        var message = _localizationService.Format("Font.Activation.ConflictConfirmFormat", string.Join(Environment.NewLine, warnings));
        return _dialogService.ShowConfirmation(title, message);
    }

    /// <summary>
    /// Liefert die angezeigte Herkunftsbezeichnung passend zur gewählten Oberflächensprache.
    /// </summary>
    private string GetLocalizedSourceName(FontSourceKind sourceKind)
    {
        // Unknown source kinds fall back to the enum name so the column is never empty.
        return sourceKind switch
        {
            FontSourceKind.WindowsFonts => _localizationService.GetString("Font.Source.WindowsFonts", "Windows-Schrift"),
            FontSourceKind.UserFonts => _localizationService.GetString("Font.Source.UserFonts", "Benutzer-Schrift"),
            FontSourceKind.ExternalFolder => _localizationService.GetString("Font.Source.ExternalFolder", "Externe Schrift"),
            _ => sourceKind.ToString()
        };
    }

    /// <summary>
    /// Normalized names that come out null are dropped by OfType&lt;string&gt;, so only usable
    /// names are returned.
    /// </summary>
    private static IEnumerable<string> GetComparableFontNames(FontFileInfo font)
    {
        return new[]
        {
            font.FamilyName,
            font.Win32FamilyName,
            font.DisplayName,
            font.PostScriptName
        }
        .Select(NormalizeFontIdentity)
        .OfType<string>();
    }

    /// <summary>
    /// Removes whitespace, hyphens and underscores and converts to upper case with the invariant
    /// culture, so "Open Sans-Bold" and "open_sans bold" both become "OPENSANSBOLD". A value made
    /// only of hyphens yields an empty string, not null.
    /// </summary>
    private static string? NormalizeFontIdentity(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return new string(value
            .Where(character => !char.IsWhiteSpace(character) && character != '-' && character != '_')
            .Select(char.ToUpperInvariant)
            .ToArray()).Trim();
    }

    private void RefreshActivationBindings()
    {
        // Flags are synced before the filter runs so the filtered list reflects the current
        // activation state, and only then are the commands and the preview properties refreshed.
        ApplyCurrentActivationState();
        ApplyFilter();
        ActivateSelectedFontCommand.NotifyCanExecuteChanged();
        DeactivateSelectedFontCommand.NotifyCanExecuteChanged();
        ToggleFontActivationCommand.NotifyCanExecuteChanged();
        ActivateSelectedFolderFontsCommand.NotifyCanExecuteChanged();
        DeactivateSelectedFolderFontsCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(SelectedPreviewFontFamily));
        OnPropertyChanged(nameof(SpecimenSheet));
    }

    private void ApplyCurrentActivationState()
    {
        var activePaths = _fontActivationService.ActiveFontPaths;
        foreach (var font in _allFonts)
        {
            // Installed fonts are never marked as temporarily active, even if the service lists
            // their path.
            font.IsTemporarilyActive = !font.IsInstalled && activePaths.Contains(font.FilePath);
        }
    }

    /// <summary>
    /// Virtual folders are computed views and cannot be edited or activated as a whole.
    /// </summary>
    private bool CanModifySelectedFolder()
    {
        var folder = SelectedFontFolder;
        return folder is not null && !folder.IsVirtual;
    }

    private bool CanModifySelectedFolderActivation()
    {
        return !IsActivationBatchRunning && CanModifySelectedFolder();
    }

    private bool CanRemoveSelectedFontFromFolder()
    {
        var folder = SelectedFontFolder;
        return folder is not null && !folder.IsVirtual && SelectedFont is not null;
    }

    private bool CanRemoveSelectedFontFromFontWerk()
    {
        var font = SelectedFont;
        // Removal is blocked while any work is running, for installed or non-external fonts, and
        // while the font's activation is changing.
        if (IsBusy || IsActivationBatchRunning || font is null || font.IsInstalled || font.SourceKind != FontSourceKind.ExternalFolder || font.IsActivationChanging)
        {
            return false;
        }

        // Nur dedizierte Einzel-Schriftquellen dürfen direkt aus FontWerk ausgeschlossen werden.
        // Schriften aus Ordnerquellen bleiben dort bewusst geschützt, damit kein ganzer Ordner irrtümlich entfernt wird.
        return IsExclusiveIndividualFontSource(font.FilePath);
    }

    /// <summary>
    /// The file must be listed in AdditionalFontFiles and must not lie inside any
    /// AdditionalFontFolders entry. Any exception from path resolution counts as not exclusive.
    /// </summary>
    private bool IsExclusiveIndividualFontSource(string filePath)
    {
        if (!_settings.AdditionalFontFiles.Any(path => string.Equals(path, filePath, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        try
        {
            var fullFilePath = Path.GetFullPath(filePath);
            foreach (var folder in _settings.AdditionalFontFolders.Where(path => !string.IsNullOrWhiteSpace(path)))
            {
                // For a folder D:\Fonts, the file D:\Fonts\Sub\a.otf gives "Sub\a.otf", which is
                // inside. D:\Other\a.otf gives "..\Other\a.otf", and a file on another drive gives
                // a rooted path, and both count as outside.
                var relative = Path.GetRelativePath(Path.GetFullPath(folder), fullFilePath);
                var isInsideFolder = !Path.IsPathRooted(relative)
                    && !string.Equals(relative, "..", StringComparison.Ordinal)
                    && !relative.StartsWith($"..{Path.DirectorySeparatorChar}", StringComparison.Ordinal)
                    && !relative.StartsWith($"..{Path.AltDirectorySeparatorChar}", StringComparison.Ordinal);
                if (isInsideFolder)
                {
                    return false;
                }
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    private bool CanCheckSampleTextCoverage()
    {
        // Coverage checks need an error-free font and non-blank sample text, and are disabled
        // while another coverage run is busy.
        return !IsCoverageBusy && SelectedFont is { HasError: false } && !string.IsNullOrWhiteSpace(SampleText);
    }

    private bool CanCheckSelectedRangeCoverage()
    {
        return !IsCoverageBusy && SelectedFont is { HasError: false } && SelectedSampleTextPreset is not null;
    }

    private bool CanCheckSelectedFolderCoverage()
    {
        // Folder coverage requires a real folder, not a virtual one, together with a chosen
        // character range preset.
        return !IsCoverageBusy && SelectedFontFolder is { IsVirtual: false } && SelectedSampleTextPreset is not null;
    }

    private bool CanShowProjectSheet()
    {
        // The project sheet has the same requirements as folder coverage and is also blocked while
        // the view model is busy.
        return !IsBusy && CanCheckSelectedFolderCoverage();
    }

    private bool CanOpenSelectedFontFolderInExplorer()
    {
        return SelectedFont is not null && !string.IsNullOrWhiteSpace(SelectedFont.FilePath);
    }

    private bool CanActivateSelectedFont()
    {
        // Enabled only for an activatable font that is not already active, with no change in
        // progress and no batch running.
        return !IsActivationBatchRunning && SelectedFont is
        {
            CanBeTemporarilyActivated: true,
            IsTemporarilyActive: false,
            IsActivationChanging: false
        };
    }

    private bool CanDeactivateSelectedFont()
    {
        return !IsActivationBatchRunning && SelectedFont is
        {
            IsInstalled: false,
            IsTemporarilyActive: true,
            IsActivationChanging: false
        };
    }

    /// <summary>
    /// Toggling is allowed when the font is active, so it can be turned off, or when it can be
    /// activated; installed fonts are always excluded.
    /// </summary>
    private bool CanToggleFontActivation(FontFileInfo? font)
    {
        return !IsActivationBatchRunning && font is not null
            && !font.IsInstalled
            && !font.IsActivationChanging
            && (font.IsTemporarilyActive || font.CanBeTemporarilyActivated);
    }

}
