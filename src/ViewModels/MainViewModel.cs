/*
 * Main window view model for the font manager, exposing bound collections, filter selections,
 * specimen values and status text, and holding the shared `_settings` and `_allFonts` state that
 * its commands replace. `InitializeAsync` loads settings, seeds specimen, filter and sample-text
 * state, prepares the library and folders, restores activations and ends in `RefreshAsync`.
 * `RefreshAsync` rereads settings, rediscovers every font and then rebuilds activation state,
 * folder badges, conflict analysis, the folder filter, the folder list and the preview in a fixed
 * order. The settings and library-folder commands save or reread settings first, then call
 * `RefreshAsync` so the lists match what was stored.
 */
using System.Buffers;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontWerk.Models;
using FontWerk.Services;

namespace FontWerk.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly IFontDiscoveryService _fontDiscoveryService;
    private readonly IFontLibraryService _fontLibraryService;
    private readonly IFontActivationService _fontActivationService;
    private readonly IFontCoverageService _fontCoverageService;
    private readonly ISpecimenSheetOutputService _specimenSheetOutputService;
    private readonly IFontFileAccessDiagnosticService _fontFileAccessDiagnosticService;
    private readonly ISettingsService _settingsService;
    private readonly IDialogService _dialogService;
    private readonly ILocalizationService _localizationService;
    private readonly IUpdateService _updateService;
    private readonly IUpdateDialogService _updateDialogService;
    private AppSettings _settings = new();
    /// <summary>
    /// Full discovery result, replaced on every refresh; `Fonts` holds the entries actually shown,
    /// and the status line reports both counts.
    /// </summary>
    private IReadOnlyList<FontFileInfo> _allFonts = Array.Empty<FontFileInfo>();
    private IReadOnlyCollection<string> _selectedFolderFontPaths = Array.Empty<string>();
    private readonly Dictionary<long, FolderCoverageStatus> _folderCoverageStatuses = new();
    private bool _isInitializingSampleText;
    private bool _isApplyingSampleTextPreset;
    private bool _isReloadingSampleTextPresets;
    private bool _isInitializingSpecimenFontSize;
    private bool _isInitializingSpecimenSampleText;
    private CancellationTokenSource? _sampleTextPreviewCancellationTokenSource;

    private const string FilterAll = "all";
    private const string SourceFilterWindows = "windows";
    private const string SourceFilterUser = "user";
    private const string SourceFilterExternal = "external";
    private const string ActivationFilterAvailable = "available";
    private const string ActivationFilterNotAvailable = "not-available";
    private const string ActivationFilterTemporaryActive = "temporary-active";
    private const string ActivationFilterTemporaryInactive = "temporary-inactive";
    private const string AssignmentFilterAssigned = "assigned";
    private const string AssignmentFilterUnassigned = "unassigned";
    /// <summary>
    /// Fixed specimen rows: the uppercase and lowercase basic Latin alphabets, the ten digits, two
    /// punctuation rows and a row of currency signs, several of them outside ASCII.
    /// </summary>
    private const string SpecimenUppercaseText = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private const string SpecimenLowercaseText = "abcdefghijklmnopqrstuvwxyz";
    private const string SpecimenNumberText = "0123456789";
    private const string SpecimenPunctuationPrimaryText = ".,;:!? ¿¡ ·• * # / \\ () [] {} - – — _ „“ ”‘’ ‹› «»";
    private const string SpecimenPunctuationSecondaryText = "@ & § ¶ © ® ™ ° | † ‡ ^ % ‰ ± × ÷ = ~ < > ≤ ≥ ≈ ≠";
    private const string SpecimenCurrencyText = "€ $ £ ¥ ₣ ₺ ₽ ₹ ₩ zł Fr ₫ ฿ ¢ ¤";

    public MainViewModel(
        IFontDiscoveryService fontDiscoveryService,
        IFontLibraryService fontLibraryService,
        IFontActivationService fontActivationService,
        IFontCoverageService fontCoverageService,
        ISpecimenSheetOutputService specimenSheetOutputService,
        IFontFileAccessDiagnosticService fontFileAccessDiagnosticService,
        ISettingsService settingsService,
        IDialogService dialogService,
        ILocalizationService localizationService,
        IUpdateService updateService,
        IUpdateDialogService updateDialogService)
    {
        _fontDiscoveryService = fontDiscoveryService;
        _fontLibraryService = fontLibraryService;
        _fontActivationService = fontActivationService;
        _fontCoverageService = fontCoverageService;
        _specimenSheetOutputService = specimenSheetOutputService;
        _fontFileAccessDiagnosticService = fontFileAccessDiagnosticService;
        _settingsService = settingsService;
        _dialogService = dialogService;
        _localizationService = localizationService;
        _updateService = updateService;
        _updateDialogService = updateDialogService;

        // The default view tracks `SampleTextPresets`, so presets added later are grouped without
        // rebuilding the view.
        SampleTextPresetsView = CollectionViewSource.GetDefaultView(SampleTextPresets);
        // `GroupDescriptions` is null for views that cannot group; the null-conditional call then
        // skips grouping instead of throwing.
        SampleTextPresetsView.GroupDescriptions?.Add(new PropertyGroupDescription(nameof(SampleTextPreset.GroupName)));
    }

    public ObservableCollection<FontFolderViewModel> FontFolders { get; } = new();

    [ObservableProperty]
    private FontFolderViewModel? selectedFontFolder;

    public ObservableCollection<FontFileInfo> Fonts { get; } = new();

    [ObservableProperty]
    private FontFileInfo? selectedFont;

    [ObservableProperty]
    private string searchText = string.Empty;

    [ObservableProperty]
    private string sampleText = string.Empty;

    [ObservableProperty]
    private IReadOnlyList<PreviewTextSegment> sampleTextPreviewSegments = Array.Empty<PreviewTextSegment>();

    public ObservableCollection<SampleTextPreset> SampleTextPresets { get; } = new();

    public ICollectionView SampleTextPresetsView { get; }

    [ObservableProperty]
    private SampleTextPreset? selectedSampleTextPreset;

    public ObservableCollection<FontFilterOption> SourceFilterOptions { get; } = new();

    [ObservableProperty]
    private FontFilterOption? selectedSourceFilter;

    public ObservableCollection<FontFilterOption> ActivationFilterOptions { get; } = new();

    [ObservableProperty]
    private FontFilterOption? selectedActivationFilter;

    public ObservableCollection<FontFilterOption> AssignmentFilterOptions { get; } = new();

    [ObservableProperty]
    private FontFilterOption? selectedAssignmentFilter;

    public ObservableCollection<FolderCoverageFontResult> FolderCoverageResults { get; } = new();

    public ObservableCollection<FontConflictAnalysisGroup> FontConflictGroups { get; } = new();

    [ObservableProperty]
    private double specimenFontSize = 28.0;

    [ObservableProperty]
    private string specimenSampleText = string.Empty;

    /// <summary>
    /// These computed properties raise no change notification of their own, so `OpenSettingsAsync`
    /// raises them by hand after reloading settings.
    /// </summary>
    public string SpecimenFontSizeText => _localizationService.Format("Specimen.FontSizeValueFormat", SpecimenFontSize);
    public string SpecimenSelectedRangeTitle => SelectedSampleTextPreset?.DisplayName ?? _localizationService.GetString("Specimen.SelectedRangeFallback", "Ausgewählter Zeichenbereich");
    /// <summary>
    /// The preset's text wins unless the preset is null or its text is blank. With no preset
    /// selected and `SampleText` set to "Hamburgefonstiv", the range text is "Hamburgefonstiv".
    /// </summary>
    public string SpecimenSelectedRangeText => string.IsNullOrWhiteSpace(SelectedSampleTextPreset?.SampleText) ? SampleText : SelectedSampleTextPreset.SampleText;
    public FontFamily SelectedPreviewFontFamily => CreatePreviewFontFamily(SelectedFont);
    /// <summary>
    /// A new snapshot is built on every read of this property.
    /// </summary>
    public SpecimenSheetSnapshot SpecimenSheet => CreateSpecimenSheetPlaceholderSnapshot();

    [ObservableProperty]
    private string coverageSummaryText = string.Empty;

    [ObservableProperty]
    private string coverageMissingText = string.Empty;

    [ObservableProperty]
    private string folderCoverageSummaryText = string.Empty;

    [ObservableProperty]
    private string fontConflictAnalysisSummaryText = string.Empty;

    [ObservableProperty]
    private string selectedFontConflictSummaryText = string.Empty;

    [ObservableProperty]
    private bool isCoverageBusy;

    [RelayCommand]
    private async Task InitializeAsync()
    {
        // Settings must be loaded first because every initializer below takes its starting value
        // from them.
        _settings = await _settingsService.LoadAsync(CancellationToken.None);
        InitializeSpecimenFontSize(_settings.SpecimenFontSize);
        InitializeSpecimenSampleText(_settings.SpecimenSampleText);
        ReloadFilterOptions();
        InitializeSampleTextSelection(_settings.SampleTextPresetId, _settings.SampleText);
        ResetCoverageResult();
        ResetFolderCoverageResult(true);

        // The library is initialized before folders are loaded or activations restored, and
        // neither step is skipped when the other fails, since each is awaited in turn.
        await _fontLibraryService.InitializeAsync(CancellationToken.None);
        await LoadFoldersAsync(null);
        await RestoreStartupActivationsAsync();
        // `RefreshAsync` reads settings again, so the values loaded above only seed the UI state
        // before discovery.
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Re-entrancy guard: a call made while a refresh runs returns at once without queuing. The
        // commands that await `RefreshAsync` then continue without a fresh font list.
        if (IsBusy)
        {
            return;
        }

        try
        {
            IsBusy = true;
            StatusText = _localizationService.GetString("Status.LoadingFonts", "Schriften werden geladen ...");

            // Settings are reread so folders or files saved by another command since the last load
            // are passed to discovery.
            _settings = await _settingsService.LoadAsync(CancellationToken.None);
            _allFonts = await _fontDiscoveryService.DiscoverAsync(_settings.AdditionalFontFolders, _settings.AdditionalFontFiles, CancellationToken.None);

            // The steps run in this order because each later step works on `_allFonts` as replaced
            // by discovery. The folder filter runs before the fallback selection below reads
            // `Fonts`.
            ApplyCurrentActivationState();
            await RefreshFolderAssignmentBadgesAsync();
            RefreshFontConflictAnalysisCore();
            await RefreshSelectedFolderFilterAsync();

            if (SelectedFont is null)
            {
                // Picks the first entry `Fonts` holds after the filter step, or null when nothing
                // is shown.
                SelectedFont = Fonts.FirstOrDefault();
            }

            // Reloads folders while passing the current folder id, so the selection can be kept;
            // with no folder selected, null is passed as at startup.
            await LoadFoldersAsync(SelectedFontFolder?.Id);
            await RefreshSampleTextPreviewAsync();

            // For example, 40 fonts shown out of 1,200 discovered are passed as 40 and 1,200.
            StatusText = _localizationService.Format("Status.FontsLoadedFormat", Fonts.Count, _allFonts.Count);
        }
        catch (Exception ex)
        {
            // Any failure in the steps above ends here and is shown as an operation error. The
            // `finally` block clears `IsBusy`, so the guard does not block later refreshes.
            ShowOperationError(
                "Error.RefreshFontsTitle",
                "Schriften konnten nicht neu geladen werden",
                "Error.RefreshFontsMessageFormat",
                "Die Schriftliste konnte nicht neu geladen werden. Details: {0}",
                ex,
                Array.Empty<object>());
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task OpenSettingsAsync()
    {
        // Settings are reread only after the dialog call returns, so whatever the dialog saved is
        // applied below.
        _dialogService.ShowSettingsDialog();

        _settings = await _settingsService.LoadAsync(CancellationToken.None);
        InitializeSpecimenFontSize(_settings.SpecimenFontSize);
        InitializeSpecimenSampleText(_settings.SpecimenSampleText);
        ReloadFilterOptions();
        // The preset currently selected is preferred over the stored preset id, so reopening
        // settings does not change the user's choice.
        ReloadSampleTextPresets(SelectedSampleTextPreset?.Id ?? _settings.SampleTextPresetId);

        OnPropertyChanged(nameof(SpecimenSelectedRangeTitle));
        OnPropertyChanged(nameof(SpecimenSelectedRangeText));
        OnPropertyChanged(nameof(SpecimenSheet));

        // Runs last so discovery sees any folder or file changes made in the dialog.
        await RefreshAsync();
    }

    [RelayCommand]
    private void OpenAbout()
    {
        _dialogService.ShowAboutDialog();
    }

    [RelayCommand]
    private async Task CheckForUpdatesAsync(CancellationToken cancellationToken)
    {
        StatusText = _localizationService.GetString("Status.UpdateChecking", "Updates werden gesucht …");
        ApplicationLog.Info("Checking for FontWerk updates.");

        try
        {
            var result = await _updateService.CheckForUpdatesAsync(cancellationToken);

            if (result.IsError)
            {
                ApplicationLog.Warning(
                    $"FontWerk update check did not complete successfully. Status={result.Status}; Diagnostic={result.DiagnosticMessage}",
                    result.Exception);
            }
            else
            {
                ApplicationLog.Info($"FontWerk update check completed. Status={result.Status}; CurrentVersion={result.CurrentVersion}; LatestVersion={result.LatestVersion}");
            }

            // Error takes precedence over availability. A result that is not an error picks
            // "available" when an update exists and otherwise "completed"; `statusFallback`
            // follows the same branches.
            var statusKey = result.IsError
                ? "Status.UpdateCheckFailed"
                : result.IsUpdateAvailable
                    ? "Status.UpdateAvailable"
                    : "Status.UpdateCheckCompleted";
            var statusFallback = result.IsError
                ? "Die Update-Prüfung ist fehlgeschlagen."
                : result.IsUpdateAvailable
                    ? "Eine neue FontWerk-Version ist verfügbar."
                    : "Die Update-Prüfung wurde abgeschlossen.";

            StatusText = _localizationService.GetString(statusKey, statusFallback);
            _updateDialogService.ShowUpdateCheckResult(result);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            ApplicationLog.Info("FontWerk update check was cancelled.");
            StatusText = _localizationService.GetString("Status.UpdateCheckCancelled", "Die Update-Prüfung wurde abgebrochen.");
        }
        catch (Exception ex)
        {
            ApplicationLog.Error("FontWerk update check failed unexpectedly.", ex);
            StatusText = _localizationService.GetString("Status.UpdateCheckFailed", "Die Update-Prüfung ist fehlgeschlagen.");
            // A failed result is built here so the user still sees the update dialog when the
            // service throws, with the exception attached for the dialog to use.
            _updateDialogService.ShowUpdateCheckResult(new UpdateCheckResult
            {
                Status = UpdateCheckStatus.Failed,
                DistributionChannel = DistributionChannel.DirectDownload,
                Exception = ex,
                DiagnosticMessage = "The update check failed unexpectedly."
            });
        }
    }

    [RelayCommand]
    private async Task AddExternalLibraryFolderAsync()
    {
        var selectedPath = _dialogService.ShowSelectFolderDialog(
            _localizationService.GetString("LibraryFolders.SelectTitle", "Externen Schriftordner auswählen"));
        // An empty or whitespace path, as returned when the folder dialog yields no selection,
        // ends the command with no status change.
        if (string.IsNullOrWhiteSpace(selectedPath))
        {
            return;
        }

        // Trimming and resolving to an absolute path makes the stored entry and the duplicate
        // check below compare the same form of the path.
        var normalizedPath = Path.GetFullPath(selectedPath.Trim());
        if (!Directory.Exists(normalizedPath))
        {
            StatusText = _localizationService.Format("Status.LibraryFolderUnavailableFormat", normalizedPath);
            return;
        }

        // The latest stored settings are loaded so the duplicate check and the save do not work on
        // a stale list.
        _settings = await _settingsService.LoadAsync(CancellationToken.None);
        // The comparison ignores case, so "C:\Fonts" and "c:\fonts" count as the same folder.
        if (_settings.AdditionalFontFolders.Any(path => string.Equals(path, normalizedPath, StringComparison.OrdinalIgnoreCase)))
        {
            StatusText = _localizationService.Format("Status.LibraryFolderAlreadyAddedFormat", normalizedPath);
            return;
        }

        _settings.AdditionalFontFolders.Add(normalizedPath);
        // Rebuilding the list also drops blank entries and case-insensitive duplicates that were
        // already stored, not only the one just added.
        _settings.AdditionalFontFolders = _settings.AdditionalFontFolders
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        await _settingsService.SaveAsync(_settings, CancellationToken.None);
        // The refresh passes the new folder to discovery, so its fonts appear in the lists.
        await RefreshAsync();

        // Set after the refresh so it replaces the font count status written by `RefreshAsync`.
        StatusText = _localizationService.Format("Status.LibraryFolderAddedFormat", normalizedPath);
    }
}
