/*
 * Backs the settings screen: InitializeAsync loads stored settings and the startup state into
 * bindable properties. Changing the theme or language selection applies it at once as a live
 * preview. SaveAsync writes everything back, and RestoreAppearancePreview rolls an unsaved preview
 * back to the last stored appearance. The persisted theme and language fields track what was last
 * loaded or saved, and the commit flag tells Restore whether the current preview was saved.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontWerk.Models;
using FontWerk.Services;

namespace FontWerk.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly ILocalizationService _localizationService;
    private readonly IThemeService _themeService;
    private readonly IStartupService _startupService;
    /// <summary>
    /// Working copy of the loaded settings; SaveAsync changes and writes back this same object, so
    /// settings not shown here keep their loaded values.
    /// </summary>
    private AppSettings _settings = new();
    private AppTheme _persistedTheme;
    private AppLanguage _persistedLanguage;
    private bool _isInitializing;
    /// <summary>
    /// True from SaveAsync until the theme or language selection changes again; while it is set,
    /// RestoreAppearancePreview leaves the current appearance alone.
    /// </summary>
    private bool _appearancePreviewCommitted;
    public IReadOnlyList<AppTheme> AvailableThemes { get; } = Enum.GetValues<AppTheme>();

    public IReadOnlyList<AppLanguageOption> AvailableLanguages { get; } = new[]
    {
        new AppLanguageOption(AppLanguage.German, "Deutsch"),
        new AppLanguageOption(AppLanguage.English, "English"),
        new AppLanguageOption(AppLanguage.French, "Français"),
        new AppLanguageOption(AppLanguage.Spanish, "Español"),
        new AppLanguageOption(AppLanguage.Italian, "Italiano"),
        new AppLanguageOption(AppLanguage.Japanese, "日本語"),
        new AppLanguageOption(AppLanguage.SimplifiedChinese, "简体中文"),
    };

    [ObservableProperty] private AppTheme selectedTheme;
    [ObservableProperty] private AppLanguage selectedLanguage;
    [ObservableProperty] private string additionalFontFoldersText = string.Empty;
    [ObservableProperty] private string additionalFontFilesText = string.Empty;
    [ObservableProperty] private bool reactivateTemporaryFontsOnStartup;
    [ObservableProperty] private bool deactivateTemporaryFontsOnExit;
    [ObservableProperty] private bool minimizeToNotificationArea;
    [ObservableProperty] private bool startWithWindows;

    public SettingsViewModel(
        ISettingsService settingsService,
        ILocalizationService localizationService,
        IThemeService themeService,
        IStartupService startupService)
    {
        _settingsService = settingsService;
        _localizationService = localizationService;
        _themeService = themeService;
        _startupService = startupService;
    }

    [RelayCommand]
    private async Task InitializeAsync()
    {
        // Without this flag, setting the selections below would fire the change hooks and apply
        // the stored theme and language again; the finally block clears it even if loading throws.
        _isInitializing = true;
        try
        {
            _settings = await _settingsService.LoadAsync();
            _persistedTheme = _settings.Theme;
            _persistedLanguage = _settings.Language;
            _appearancePreviewCommitted = false;
            SelectedTheme = _settings.Theme;
            SelectedLanguage = _settings.Language;
            AdditionalFontFoldersText = string.Join(Environment.NewLine, _settings.AdditionalFontFolders);
            AdditionalFontFilesText = string.Join(Environment.NewLine, _settings.AdditionalFontFiles);
            ReactivateTemporaryFontsOnStartup = _settings.ReactivateTemporaryFontsOnStartup;
            DeactivateTemporaryFontsOnExit = _settings.DeactivateTemporaryFontsOnExit;
            MinimizeToNotificationArea = _settings.MinimizeToNotificationArea;
            // Read from the startup service rather than the stored settings, so the checkbox shows
            // the current registration.
            StartWithWindows = await _startupService.IsEnabledAsync();
        }
        finally
        {
            _isInitializing = false;
        }
    }

    partial void OnSelectedThemeChanged(AppTheme value)
    {
        if (_isInitializing)
        {
            return;
        }

        // Applied at once as an unsaved preview, which RestoreAppearancePreview undoes unless
        // SaveAsync runs first.
        _appearancePreviewCommitted = false;
        _themeService.ApplyTheme(value);
    }

    partial void OnSelectedLanguageChanged(AppLanguage value)
    {
        if (_isInitializing)
        {
            return;
        }

        _appearancePreviewCommitted = false;
        _localizationService.ApplyLanguage(value);
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        _settings.Theme = SelectedTheme;
        _settings.Language = SelectedLanguage;
        // One entry per line: entries are trimmed, blank lines are dropped and case-insensitive
        // duplicates are removed, keeping the first; lines "A", "", " a ", "B" give ["A", "B"].
        _settings.AdditionalFontFolders = AdditionalFontFoldersText
            .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        _settings.AdditionalFontFiles = AdditionalFontFilesText
            .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        _settings.ReactivateTemporaryFontsOnStartup = ReactivateTemporaryFontsOnStartup;
        _settings.DeactivateTemporaryFontsOnExit = DeactivateTemporaryFontsOnExit;
        _settings.MinimizeToNotificationArea = MinimizeToNotificationArea;
        _settings.StartWithWindows = StartWithWindows;

        // The startup registration changes before the settings file is written, so if this throws
        // nothing is saved and the persisted appearance stays as it was.
        await _startupService.SetEnabledAsync(StartWithWindows);
        await _settingsService.SaveAsync(_settings);
        _persistedTheme = _settings.Theme;
        _persistedLanguage = _settings.Language;
        _appearancePreviewCommitted = true;
        // Applies the saved values again after marking the preview committed, so later
        // RestoreAppearancePreview calls do nothing until the theme or language changes again.
        _localizationService.ApplyLanguage(_settings.Language);
        _themeService.ApplyTheme(_settings.Theme);
    }

    public void RestoreAppearancePreview()
    {
        // There is nothing to undo during loading or right after a save; otherwise language and
        // theme return to the values last loaded or saved.
        if (_isInitializing || _appearancePreviewCommitted)
        {
            return;
        }

        _localizationService.ApplyLanguage(_persistedLanguage);
        _themeService.ApplyTheme(_persistedTheme);
    }
}
