/*
 * Registers dropped font files and folders as extra library sources and runs the folder and font
 * commands of the main view. A drop classifies paths, merges new ones into the saved settings and,
 * when folders were dropped, refreshes the library. It then loads any dropped files not yet known
 * and can assign the matching fonts to a target folder. The folder commands follow one pattern:
 * read the selected folder's Id, call the library service, reload the folder list with that Id,
 * then set a localized status text. The font commands set the font's IsActivationChanging flag
 * around temporary activation so that it cannot be started twice.
 */
using System.IO;
using CommunityToolkit.Mvvm.Input;
using FontWerk.Models;
using FontWerk.Services;

namespace FontWerk.ViewModels;

public partial class MainViewModel
{
    /// <summary>
    /// Returns without doing anything when no usable path remains after trimming. Otherwise the
    /// status text reports counts of added sources, already registered sources, matched fonts or
    /// assignments, and invalid paths. A non-null targetFolder without an Id skips assignment but
    /// still reports with the assignment message, where the assignment counts stay zero.
    /// </summary>
    public async Task AddDroppedExternalLibraryPathsAsync(
        IEnumerable<string> droppedPaths,
        FontFolderViewModel? targetFolder)
    {
        // First de-duplication, on the raw trimmed strings: "C:\Fonts\a.otf" and "c:\fonts\A.OTF"
        // collapse into one entry before any disk access.
        var normalizedDroppedPaths = droppedPaths
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Select(path => path.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (normalizedDroppedPaths.Count == 0)
        {
            return;
        }

        var foldersToRegister = new List<string>();
        var filesToRegister = new List<string>();
        var droppedFontFiles = new List<string>();
        var droppedFolders = new List<string>();
        // Counts paths that are neither an existing directory nor an existing file with a
        // supported extension, plus paths that make GetFullPath throw.
        var invalid = 0;

        foreach (var droppedPath in normalizedDroppedPaths)
        {
            try
            {
                // Directories are checked before files, so a path that exists as a folder is never
                // treated as a font file.
                var normalizedPath = Path.GetFullPath(droppedPath);
                if (Directory.Exists(normalizedPath))
                {
                    foldersToRegister.Add(normalizedPath);
                    droppedFolders.Add(normalizedPath);
                    continue;
                }

                if (File.Exists(normalizedPath) && IsSupportedDroppedFontFile(normalizedPath))
                {
                    filesToRegister.Add(normalizedPath);
                    droppedFontFiles.Add(normalizedPath);
                    continue;
                }

                invalid++;
            }
            catch
            {
                invalid++;
            }
        }

        // Second de-duplication after GetFullPath, because different spellings such as a relative
        // path and its absolute form can resolve to the same full path. The Exists filters drop
        // entries that disappeared between the two checks.
        foldersToRegister = foldersToRegister
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(Directory.Exists)
            .ToList();
        filesToRegister = filesToRegister
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(File.Exists)
            .ToList();
        droppedFontFiles = droppedFontFiles
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        droppedFolders = droppedFolders
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (foldersToRegister.Count == 0 && filesToRegister.Count == 0)
        {
            StatusText = _localizationService.GetString(
                "Status.LibraryDropNoSupportedItems",
                "Keine unterstützten Schriftdateien oder Ordner gefunden.");
            return;
        }

        // Settings are reloaded here rather than reused, so the merge and the later save start
        // from the stored lists.
        _settings = await _settingsService.LoadAsync();

        // Hash sets of the sources already registered. Add returns false for a path that is
        // already present, which sorts each dropped source into added or existing.
        var existingFolders = _settings.AdditionalFontFolders
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var existingFiles = _settings.AdditionalFontFiles
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var addedSources = 0;
        var existingSourceCount = 0;

        foreach (var folder in foldersToRegister)
        {
            if (existingFolders.Add(folder))
            {
                _settings.AdditionalFontFolders.Add(folder);
                addedSources++;
            }
            else
            {
                existingSourceCount++;
            }
        }

        foreach (var file in filesToRegister)
        {
            if (existingFiles.Add(file))
            {
                _settings.AdditionalFontFiles.Add(file);
                addedSources++;
            }
            else
            {
                existingSourceCount++;
            }
        }

        // Both lists are rewritten de-duplicated ordinally ignoring case and sorted in
        // current-culture order, and the sorted lists are saved when at least one source was
        // added.
        _settings.AdditionalFontFolders = _settings.AdditionalFontFolders
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(path => path, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        _settings.AdditionalFontFiles = _settings.AdditionalFontFiles
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(path => path, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // Nothing is written when every dropped source was already registered.
        if (addedSources > 0)
        {
            await _settingsService.SaveAsync(_settings);
        }

        // The selected folder Id is read before the reloads so that it can be handed to
        // LoadFoldersAsync afterwards.
        var selectedFolderId = SelectedFontFolder?.Id;
        // The refresh and the file loading below run only after the activation service's
        // WaitForIdleAsync has completed.
        await _fontActivationService.WaitForIdleAsync();

        // A full refresh runs only for dropped folders. Single files are merged into the font list
        // by the next call, which avoids a full rescan.
        if (droppedFolders.Count > 0)
        {
            await RefreshAsync();
        }

        await EnsureDroppedFontFilesLoadedAsync(droppedFontFiles);

        // Candidates come from the font list after loading, so fonts found inside dropped folders
        // count as well as the exact dropped files.
        var candidates = GetDroppedAssignmentCandidates(droppedFontFiles, droppedFolders);
        var assigned = 0;
        var alreadyAssigned = 0;
        var skippedAssignment = 0;

        // AssignFontToFolderAsync returning false is counted as already assigned.
        if (targetFolder?.Id is { } targetFolderId)
        {
            foreach (var font in candidates)
            {
                if (await _fontLibraryService.AssignFontToFolderAsync(targetFolderId, font))
                {
                    assigned++;
                }
                else
                {
                    alreadyAssigned++;
                }
            }

            // Counts dropped files for which no font with that exact path is in the list, for
            // example files that discovery returned nothing for. Fonts from dropped folders never
            // count here.
            skippedAssignment = droppedFontFiles.Count(file =>
                !candidates.Any(font => string.Equals(font.FilePath, file, StringComparison.OrdinalIgnoreCase)));

            await LoadFoldersAsync(selectedFolderId);
            await RefreshFolderAssignmentBadgesAsync();
            await RefreshSelectedFolderFilterAsync();
        }

        StatusText = targetFolder is null
            ? _localizationService.Format(
                "Status.LibraryDropAddedFormat",
                addedSources,
                existingSourceCount,
                candidates.Count,
                invalid)
            : _localizationService.Format(
                "Status.LibraryDropAssignedFormat",
                addedSources,
                existingSourceCount,
                assigned,
                alreadyAssigned,
                skippedAssignment,
                targetFolder.Name);
    }

    /// <summary>
    /// Merges dropped files into the in-memory font list without rescanning the library. A file is
    /// loaded when it exists on disk and either has no entry yet or its entry has HasError set, so
    /// broken entries get another read.
    /// </summary>
    private async Task EnsureDroppedFontFilesLoadedAsync(IReadOnlyCollection<string> droppedFontFiles)
    {
        var filesToLoad = droppedFontFiles
            .Where(File.Exists)
            .Where(file =>
            {
                var existing = _allFonts.FirstOrDefault(font =>
                    string.Equals(font.FilePath, file, StringComparison.OrdinalIgnoreCase));
                return existing is null || existing.HasError;
            })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (filesToLoad.Count == 0)
        {
            return;
        }

        var reloadedFonts = await _fontDiscoveryService.DiscoverFilesAsync(filesToLoad)
            ;
        // When discovery yields nothing, the list stays unchanged, including any entries with
        // errors.
        if (reloadedFonts.Count == 0)
        {
            return;
        }

        // All requested paths are removed before the new results are appended, so a reloaded font
        // replaces its old entry instead of sitting beside it. DistinctBy keeps the first entry
        // per path, and the result is sorted by family, face and file name.
        var reloadedPaths = filesToLoad.ToHashSet(StringComparer.OrdinalIgnoreCase);
        _allFonts = _allFonts
            .Where(font => !reloadedPaths.Contains(font.FilePath))
            .Concat(reloadedFonts)
            .DistinctBy(font => font.FilePath, StringComparer.OrdinalIgnoreCase)
            .OrderBy(font => font.FamilyName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(font => font.FaceName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(font => font.FileName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // After the list changes, the derived views are rebuilt: activation state, folder badges,
        // conflict analysis and the selected folder's filter.
        ApplyCurrentActivationState();
        await RefreshFolderAssignmentBadgesAsync();
        RefreshFontConflictAnalysisCore();
        await RefreshSelectedFolderFilterAsync();
    }

    /// <summary>
    /// Selects fonts whose path equals a dropped file, or that lie anywhere below a dropped folder,
    /// at any depth. Each path is returned once.
    /// </summary>
    private IReadOnlyList<FontFileInfo> GetDroppedAssignmentCandidates(
        IReadOnlyCollection<string> droppedFontFiles,
        IReadOnlyCollection<string> droppedFolders)
    {
        var exactFiles = droppedFontFiles.ToHashSet(StringComparer.OrdinalIgnoreCase);

        return _allFonts
            .Where(font =>
                exactFiles.Contains(font.FilePath) ||
                droppedFolders.Any(folder => IsPathInDirectory(font.FilePath, folder)))
            .DistinctBy(font => font.FilePath, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Compares only the extension, ordinally and ignoring case, against
    /// SupportedDroppedFontExtensions. The file's content is not checked.
    /// </summary>
    private static bool IsSupportedDroppedFontFile(string path)
    {
        return SupportedDroppedFontExtensions.Contains(
            Path.GetExtension(path),
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Decides containment from the relative path. For the folder C:\Fonts, the file
    /// C:\Fonts\Sub\a.ttf gives "Sub\a.ttf", which is inside. C:\Other\a.ttf gives
    /// "..\Other\a.ttf", which is outside. D:\a.ttf stays rooted, which is outside. The folder
    /// itself gives ".", which is also rejected. Any exception from the path APIs yields false.
    /// </summary>
    private static bool IsPathInDirectory(string filePath, string directoryPath)
    {
        try
        {
            var relativePath = Path.GetRelativePath(directoryPath, filePath);
            return !string.IsNullOrWhiteSpace(relativePath) &&
                   relativePath != "." &&
                   !relativePath.StartsWith($"..{Path.DirectorySeparatorChar}", StringComparison.Ordinal) &&
                   !relativePath.StartsWith($"..{Path.AltDirectorySeparatorChar}", StringComparison.Ordinal) &&
                   !Path.IsPathRooted(relativePath);
        }
        catch
        {
            return false;
        }
    }

    [RelayCommand]
    private async Task CreateFolderAsync()
    {
        // The new folder is created under the selected folder, or with a null parent when nothing
        // is selected.
        var parentFolderId = SelectedFontFolder?.Id;

        var defaultName = _localizationService.GetString("Folders.NewDefaultName", "Neuer Ordner");

        var name = _dialogService.ShowFolderNameDialog(
            title: _localizationService.GetString("Folders.NewTitle", "Ordner anlegen"),
            prompt: _localizationService.GetString("Folders.NamePrompt", "Ordnername:"),
            initialName: defaultName);

        // A cancelled dialog or a blank name creates nothing. Otherwise the name is trimmed before
        // it is stored.
        if (string.IsNullOrWhiteSpace(name))
            return;

        var created = await _fontLibraryService.CreateFolderAsync(name.Trim(), parentFolderId);

        // Reloading with the new folder's Id passes that Id to LoadFoldersAsync, the same way the
        // other commands pass the Id of the folder they changed.
        await LoadFoldersAsync(created.Id);

        StatusText = _localizationService.Format("Status.FolderCreatedFormat", created.Name);
    }

    [RelayCommand(CanExecute = nameof(CanModifySelectedFolder))]
    private async Task RenameFolderAsync()
    {
        if (SelectedFontFolder?.Id is not { } folderId)
            return;

        // The current name seeds the dialog. The status text below uses the trimmed new name, not
        // the name read back from the reloaded folder.
        var currentName = SelectedFontFolder.Name;

        var name = _dialogService.ShowFolderNameDialog(
            title: _localizationService.GetString("Folders.RenameTitle", "Ordner umbenennen"),
            prompt: _localizationService.GetString("Folders.NamePrompt", "Ordnername:"),
            initialName: currentName);

        if (string.IsNullOrWhiteSpace(name))
            return;

        await _fontLibraryService.RenameFolderAsync(folderId, name.Trim());

        // Folder badges are refreshed after the list reload, so they are rebuilt once the renamed
        // folder has been loaded.
        await LoadFoldersAsync(folderId);

        await RefreshFolderAssignmentBadgesAsync();

        StatusText = _localizationService.Format("Status.FolderRenamedFormat", name.Trim());
    }

    [RelayCommand(CanExecute = nameof(CanModifySelectedFolder))]
    private async Task SetFolderColorAsync()
    {
        if (SelectedFontFolder?.Id is not { } folderId)
            return;

        // The name is read before the dialog and the reload, so the status text names the folder
        // as it was when the command ran.
        var folderName = SelectedFontFolder.Name;

        var result = _dialogService.ShowFolderColorDialog(
            title: _localizationService.GetString("Folders.ColorTitle", "Farb-Tag wählen"),
            currentColorHex: SelectedFontFolder.ColorHex);

        // Null means the dialog was cancelled. A blank ColorHex in a result is still stored, and
        // the status text treats it as removing the colour tag.
        if (result is null)
            return;

        await _fontLibraryService.SetFolderColorAsync(folderId, result.ColorHex);

        await LoadFoldersAsync(folderId);

        await RefreshFolderAssignmentBadgesAsync();

        StatusText = string.IsNullOrWhiteSpace(result.ColorHex)
            ? _localizationService.Format("Status.FolderColorRemovedFormat", folderName)
            : _localizationService.Format("Status.FolderColorChangedFormat", folderName);
    }

    [RelayCommand(CanExecute = nameof(CanModifySelectedFolder))]
    private async Task ToggleSelectedFolderAutoActivateAsync()
    {
        if (SelectedFontFolder?.Id is not { } folderId)
            return;

        var folderName = SelectedFontFolder.Name;
        // The new value is the inverse of the view model's current AutoActivate flag. Nothing is
        // reread from the service first.
        var newValue = !SelectedFontFolder.AutoActivate;

        await _fontLibraryService.SetFolderAutoActivateAsync(folderId, newValue);

        await LoadFoldersAsync(folderId);

        StatusText = newValue
            ? _localizationService.Format("Status.FolderAutoActivateEnabledFormat", folderName)
            : _localizationService.Format("Status.FolderAutoActivateDisabledFormat", folderName);
    }

    [RelayCommand(CanExecute = nameof(CanModifySelectedFolder))]
    private async Task DeleteFolderAsync()
    {
        if (SelectedFontFolder?.Id is not { } folderId)
            return;

        var folderName = SelectedFontFolder.Name;

        var confirmed = _dialogService.ShowConfirmation(
            title: _localizationService.GetString("Folders.DeleteTitle", "Ordner löschen"),
            message: _localizationService.Format(
                "Folders.DeleteConfirmFormat",
                folderName));

        if (!confirmed)
            return;

        // Deletion happens only after the user confirms. The folder list is then reloaded with no
        // Id to pass on.
        await _fontLibraryService.DeleteFolderAsync(folderId);

        await LoadFoldersAsync();

        await RefreshFolderAssignmentBadgesAsync();
        await RefreshSelectedFolderFilterAsync();

        // Selection moves to the first remaining folder, or to null when none are left.
        SelectedFontFolder = FontFolders.FirstOrDefault();

        StatusText = _localizationService.Format("Status.FolderDeletedFormat", folderName);
    }

    [RelayCommand(CanExecute = nameof(CanModifySelectedFolder))]
    private async Task EditFolderMetadataAsync()
    {
        if (SelectedFontFolder?.Id is not { } folderId)
            return;

        var metadata = _dialogService.ShowFolderMetadataDialog(
            title: _localizationService.GetString("FolderMetadata.DialogTitle", "Projekt-Metadaten bearbeiten"),
            currentMetadata: new FolderMetadataDialogResult(
                SelectedFontFolder.ProjectName,
                SelectedFontFolder.CustomerName,
                SelectedFontFolder.Languages,
                SelectedFontFolder.Notes));

        // Null means the dialog was cancelled, and nothing is saved.
        if (metadata is null)
            return;

        await _fontLibraryService.SetFolderMetadataAsync(folderId, new FolderMetadata
        {
            ProjectName = metadata.ProjectName,
            CustomerName = metadata.CustomerName,
            Languages = metadata.Languages,
            Notes = metadata.Notes
        });

        await LoadFoldersAsync(folderId);
        // The name comes from the selection after the reload, with an empty string when nothing is
        // selected.
        StatusText = _localizationService.Format("Status.FolderMetadataSavedFormat", SelectedFontFolder?.Name ?? string.Empty);
    }

    [RelayCommand(CanExecute = nameof(CanModifySelectedFolder))]
    private async Task ExportSelectedFolderFontsAsync()
    {
        if (SelectedFontFolder?.Id is not { } folderId)
            return;

        // A cancelled or blank target choice exports nothing. CreateDirectory also accepts a
        // folder that already exists.
        var targetFolder = _dialogService.ShowSelectFolderDialog(
            _localizationService.GetString("Folders.Export.SelectTargetTitle", "Zielordner für Schriftexport auswählen"));

        if (string.IsNullOrWhiteSpace(targetFolder))
            return;

        try
        {
            Directory.CreateDirectory(targetFolder);

            var fontPaths = await _fontLibraryService.GetFontPathsForFolderTreeAsync(folderId);
            var exportedCount = 0;
            var skippedCount = 0;
            var failedCount = 0;

            // Files are copied in file-name order. Each destination name comes from
            // CreateUniqueDestinationPath, and overwrite false makes the copy throw instead of
            // replacing an existing file, which counts as failed.
            foreach (var fontPath in fontPaths.OrderBy(path => Path.GetFileName(path) ?? path, StringComparer.CurrentCultureIgnoreCase))
            {
                try
                {
                    // Paths that no longer exist or have no file name are counted as skipped, not
                    // failed, and the loop continues.
                    if (!File.Exists(fontPath))
                    {
                        skippedCount++;
                        continue;
                    }

                    var fileName = Path.GetFileName(fontPath);
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        skippedCount++;
                        continue;
                    }

                    var destinationPath = CreateUniqueDestinationPath(targetFolder, fileName);

                    File.Copy(fontPath, destinationPath, overwrite: false);
                    exportedCount++;
                }
                catch (Exception exception)
                {
                    ApplicationLog.Warning($"Font export failed for file '{fontPath}'.", exception);
                    failedCount++;
                }
            }

            StatusText = _localizationService.Format(
                "Status.FolderExportFinishedFormat",
                SelectedFontFolder!.Name,
                exportedCount,
                skippedCount,
                failedCount,
                targetFolder);
        }
        catch (Exception exception)
        {
            ShowOperationError(
                "Error.FolderExportTitle",
                "Schriften konnten nicht exportiert werden",
                "Error.FolderExportMessageFormat",
                "Die Projektschriften konnten nicht exportiert werden. Details: {0}",
                exception);
        }
    }

    [RelayCommand(CanExecute = nameof(CanActivateSelectedFont))]
    private async Task ActivateSelectedFontAsync()
    {
        var font = SelectedFont;
        // IsActivationChanging blocks a second start while a change on this font is still running.
        // The finally block clears it even when activation throws.
        if (font is null || font.IsActivationChanging)
            return;

        font.IsActivationChanging = true;
        RefreshActivationBindings();

        try
        {
            // Activation is temporary and leaves the selection alone. The bindings are refreshed
            // before and after so that the UI shows the busy state.
            await ActivateFontAsync(
                font,
                persistRequest: true,
                checkWarnings: true);
        }
        finally
        {
            font.IsActivationChanging = false;
            RefreshActivationBindings();
        }
    }

    [RelayCommand(CanExecute = nameof(CanDeactivateSelectedFont))]
    private async Task DeactivateSelectedFontAsync()
    {
        var font = SelectedFont;
        // Mirrors activation: the same busy flag guard, temporary deactivation, and the flag reset
        // in finally.
        if (font is null || font.IsActivationChanging)
            return;

        font.IsActivationChanging = true;
        RefreshActivationBindings();

        try
        {
            await DeactivateFontAsync(
                font,
                removePersistedRequest: true);
        }
        finally
        {
            font.IsActivationChanging = false;
            RefreshActivationBindings();
        }
    }

    [RelayCommand(CanExecute = nameof(CanToggleFontActivation))]
    private async Task ToggleFontActivationAsync(FontFileInfo font)
    {
        // The CanExecute check is repeated because the command may run with a font whose state
        // changed since the UI last asked.
        if (font is null || !CanToggleFontActivation(font))
            return;

        // The toggled font becomes the selected font before the change starts. Only this command's
        // CanExecute is re-evaluated here; all activation bindings are refreshed when it ends.
        SelectedFont = font;
        font.IsActivationChanging = true;
        ToggleFontActivationCommand.NotifyCanExecuteChanged();

        try
        {
            // The direction depends only on IsTemporarilyActive: a temporarily active font is
            // deactivated, and any other font is activated temporarily.
            if (font.IsTemporarilyActive)
            {
                await DeactivateFontAsync(
                    font,
                    removePersistedRequest: true);
            }
            else
            {
                await ActivateFontAsync(
                    font,
                    persistRequest: true,
                    checkWarnings: true);
            }
        }
        finally
        {
            font.IsActivationChanging = false;
            RefreshActivationBindings();
        }
    }
}
