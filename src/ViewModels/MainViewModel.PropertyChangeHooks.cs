/*
 * Part of the main view model. It holds the conflict text, busy and status fields, plus the
 * generated change hooks that react to them and to other observable properties. Each hook tells
 * the commands that depend on the changed value to re-query CanExecute, clears coverage results
 * that are now out of date, and starts preview or filter refreshes without awaiting them. Values
 * backed by settings (sample text, preset, specimen size and specimen text) are written into the
 * shared _settings object and saved without awaiting. Flags set during initialization or preset
 * application stop the hooks from saving or re-selecting while values are loaded.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using FontWerk.Models;

namespace FontWerk.ViewModels;

public partial class MainViewModel : ObservableObject
{
    [ObservableProperty]
    private string selectedFontConflictDetailsText =
        "Install-Konflikt: Noch kein Konflikt bekannt. Wichtige Datei-, Format- oder Familienwerte werden hier angezeigt, sobald ein Konflikt erkannt wird.";

    /// <summary>
    /// When this changes, OnIsBusyChanged re-evaluates the specimen, project sheet and removal
    /// commands.
    /// </summary>
    [ObservableProperty]
    private bool isBusy;

    /// <summary>
    /// When this changes, OnIsActivationBatchRunningChanged re-evaluates the activation and removal
    /// commands.
    /// </summary>
    [ObservableProperty]
    private bool isActivationBatchRunning;

    [ObservableProperty]
    private string statusText = "Startbereit";

    partial void OnSelectedFontFolderChanged(FontFolderViewModel value)
    {
        RenameFolderCommand.NotifyCanExecuteChanged();
        DeleteFolderCommand.NotifyCanExecuteChanged();
        EditFolderMetadataCommand.NotifyCanExecuteChanged();
        ExportSelectedFolderFontsCommand.NotifyCanExecuteChanged();
        SetFolderColorCommand.NotifyCanExecuteChanged();
        ToggleSelectedFolderAutoActivateCommand.NotifyCanExecuteChanged();
        ActivateSelectedFolderFontsCommand.NotifyCanExecuteChanged();
        DeactivateSelectedFolderFontsCommand.NotifyCanExecuteChanged();
        CheckSelectedFolderCoverageCommand.NotifyCanExecuteChanged();
        ShowProjectSheetCommand.NotifyCanExecuteChanged();
        RemoveSelectedFontFromFolderCommand.NotifyCanExecuteChanged();
        RemoveSelectedFontFromFontWerkCommand.NotifyCanExecuteChanged();
        ResetFolderCoverageResult(false);
        // The refresh is not awaited, so the hook returns before the folder filter has been
        // rebuilt.
        _ = RefreshSelectedFolderFilterAsync();
    }

    partial void OnSelectedFontChanged(FontFileInfo value)
    {
        // These properties are derived from the selected font and are raised by name so that
        // bindings re-read them.
        OnPropertyChanged("SelectedPreviewFontFamily");
        OnPropertyChanged("SpecimenSheet");
        ActivateSelectedFontCommand.NotifyCanExecuteChanged();
        DeactivateSelectedFontCommand.NotifyCanExecuteChanged();
        RemoveSelectedFontFromFolderCommand.NotifyCanExecuteChanged();
        RemoveSelectedFontFromFontWerkCommand.NotifyCanExecuteChanged();
        OpenSelectedFontFolderInExplorerCommand.NotifyCanExecuteChanged();
        CheckSelectedFontFileAccessCommand.NotifyCanExecuteChanged();
        CheckSampleTextCoverageCommand.NotifyCanExecuteChanged();
        CheckSelectedRangeCoverageCommand.NotifyCanExecuteChanged();
        CheckSelectedFolderCoverageCommand.NotifyCanExecuteChanged();
        ShowSpecimenSheetPreviewCommand.NotifyCanExecuteChanged();
        PrintSpecimenSheetCommand.NotifyCanExecuteChanged();
        ExportSpecimenSheetPdfCommand.NotifyCanExecuteChanged();
        UpdateSelectedFontConflictTexts();
        ResetCoverageResult();
        _ = RefreshSampleTextPreviewAsync();
    }

    partial void OnSearchTextChanged(string value)
    {
        ApplyFilter();
    }

    partial void OnSampleTextChanged(string value)
    {
        // While the text is loaded from settings, nothing is saved and the preset selection stays
        // as it is.
        if (_isInitializingSampleText)
        {
            return;
        }

        _settings.SampleText = value;
        // A manual edit made while a non-custom preset is selected switches the selection to the
        // first custom preset. For example, if the user edits a preset's text, the selection
        // becomes the custom entry, and OnSelectedSampleTextPresetChanged then leaves the text as
        // typed. If no custom preset exists, FirstOrDefault returns null, that hook ignores null,
        // and the next line stores "custom".
        if (!_isApplyingSampleTextPreset)
        {
            var currentPreset = SelectedSampleTextPreset;
            if (currentPreset != null && !currentPreset.IsCustom)
            {
                SelectedSampleTextPreset = SampleTextPresets.FirstOrDefault(p => p.IsCustom);
            }
        }

        _settings.SampleTextPresetId = SelectedSampleTextPreset?.Id ?? SampleTextPreset.CustomId;
        // The save is not awaited, so the rest of the hook runs straight away.
        _ = _settingsService.SaveAsync(_settings);
        OnPropertyChanged("SpecimenSelectedRangeTitle");
        OnPropertyChanged("SpecimenSelectedRangeText");
        OnPropertyChanged("SpecimenSheet");
        CheckSampleTextCoverageCommand.NotifyCanExecuteChanged();
        CheckSelectedRangeCoverageCommand.NotifyCanExecuteChanged();
        CheckSelectedFolderCoverageCommand.NotifyCanExecuteChanged();
        ShowProjectSheetCommand.NotifyCanExecuteChanged();
        ResetCoverageResult();
        ResetFolderCoverageResult(true);
        _ = RefreshSampleTextPreviewAsync();
    }

    partial void OnSelectedSampleTextPresetChanged(SampleTextPreset value)
    {
        // A null selection, loading from settings and rebuilding the preset list must not
        // overwrite the sample text or the settings.
        if (value == null || _isInitializingSampleText || _isReloadingSampleTextPresets)
        {
            return;
        }

        _settings.SampleTextPresetId = value.Id;
        if (!value.IsCustom)
        {
            // The flag keeps OnSampleTextChanged from switching back to the custom preset. That
            // hook still saves the settings and refreshes the preview. It does not run at all if
            // the preset text equals the current text.
            _isApplyingSampleTextPreset = true;
            SampleText = value.SampleText;
            _isApplyingSampleTextPreset = false;
        }

        // For a custom preset, the current text is kept and stored as it is.
        _settings.SampleText = SampleText;
        _ = _settingsService.SaveAsync(_settings);
        OnPropertyChanged("SpecimenSelectedRangeTitle");
        OnPropertyChanged("SpecimenSelectedRangeText");
        OnPropertyChanged("SpecimenSheet");
        CheckSelectedRangeCoverageCommand.NotifyCanExecuteChanged();
        CheckSelectedFolderCoverageCommand.NotifyCanExecuteChanged();
        ShowProjectSheetCommand.NotifyCanExecuteChanged();
        ResetCoverageResult();
        ResetFolderCoverageResult(true);
    }

    partial void OnSelectedSourceFilterChanged(FontFilterOption value)
    {
        ApplyFilter();
    }

    partial void OnSelectedActivationFilterChanged(FontFilterOption value)
    {
        ApplyFilter();
    }

    partial void OnSelectedAssignmentFilterChanged(FontFilterOption value)
    {
        ApplyFilter();
    }

    partial void OnSpecimenFontSizeChanged(double value)
    {
        // The size is limited to 12 to 72 points. Setting 80 assigns 72, which re-enters this hook
        // and saves 72; the outer call then returns, so 80 is never saved. The 0.01 tolerance
        // avoids re-assigning values that already lie in range.
        var clamped = Math.Clamp(value, 12d, 72d);
        if (Math.Abs(clamped - value) > 0.01)
        {
            SpecimenFontSize = clamped;
            return;
        }

        OnPropertyChanged("SpecimenFontSizeText");
        OnPropertyChanged("SpecimenSheet");
        // Notifications are still raised during initialization so the view shows the loaded size;
        // only saving is skipped.
        if (_isInitializingSpecimenFontSize)
        {
            return;
        }

        _settings.SpecimenFontSize = clamped;
        _ = _settingsService.SaveAsync(_settings);
    }

    partial void OnSpecimenSampleTextChanged(string value)
    {
        if (_isInitializingSpecimenSampleText)
        {
            return;
        }

        // Unlike SampleText, this only affects the specimen sheet, so no coverage results are
        // reset.
        _settings.SpecimenSampleText = value;
        OnPropertyChanged("SpecimenSheet");
        _ = _settingsService.SaveAsync(_settings);
    }

    /// <summary>
    /// Coverage commands are re-evaluated whenever a coverage check starts or ends.
    /// </summary>
    partial void OnIsCoverageBusyChanged(bool value)
    {
        CheckSampleTextCoverageCommand.NotifyCanExecuteChanged();
        CheckSelectedRangeCoverageCommand.NotifyCanExecuteChanged();
        CheckSelectedFolderCoverageCommand.NotifyCanExecuteChanged();
        ShowProjectSheetCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsBusyChanged(bool value)
    {
        ShowSpecimenSheetPreviewCommand.NotifyCanExecuteChanged();
        PrintSpecimenSheetCommand.NotifyCanExecuteChanged();
        ExportSpecimenSheetPdfCommand.NotifyCanExecuteChanged();
        ShowProjectSheetCommand.NotifyCanExecuteChanged();
        RemoveConflictFontCommand.NotifyCanExecuteChanged();
        RemoveSelectedFontFromFontWerkCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// A running activation batch affects single-font activation, folder activation and removal
    /// commands.
    /// </summary>
    partial void OnIsActivationBatchRunningChanged(bool value)
    {
        ActivateSelectedFontCommand.NotifyCanExecuteChanged();
        DeactivateSelectedFontCommand.NotifyCanExecuteChanged();
        ToggleFontActivationCommand.NotifyCanExecuteChanged();
        ActivateSelectedFolderFontsCommand.NotifyCanExecuteChanged();
        DeactivateSelectedFolderFontsCommand.NotifyCanExecuteChanged();
        RemoveConflictFontCommand.NotifyCanExecuteChanged();
        RemoveSelectedFontFromFontWerkCommand.NotifyCanExecuteChanged();
    }
}
