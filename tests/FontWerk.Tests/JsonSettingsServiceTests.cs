/*
 * Settings: JsonSettingsService saves settings.json under the test's roaming app-data folder and
 * loads it back; a missing or malformed file loads the defaults. The settings screen reverts an
 * unsaved preview to the saved appearance when it closes.
 */
using System.Text.Json;
using FontWerk.Models;
using FontWerk.Services;
using FontWerk.ViewModels;
using Xunit;

namespace FontWerk.Tests;

public sealed class JsonSettingsServiceTests
{
    /// <summary>
    /// The theory below writes and deletes this file itself, so the path must be the one
    /// JsonSettingsService reads. Otherwise its cases would load whatever another test left behind.
    /// </summary>
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velnetor Studio", "FontWerk", "settings.json");

    [Fact]
    public async Task SavedSettingsLoadBackFromNewInstance()
    {
        // Every field gets a non-default value, including both lists and the nested placement, so
        // a field lost on the way through the file shows up as a difference.
        var saved = new AppSettings
        {
            Language = AppLanguage.Japanese,
            Theme = AppTheme.Dark,
            AdditionalFontFolders = ["/fonts/a", "/fonts/b"],
            AdditionalFontFiles = ["/fonts/c.otf"],
            MainWindowPlacement = new WindowPlacementSettings { Left = 10, Top = 20, Width = 800, Height = 600, IsMaximized = true }
        };

        await new JsonSettingsService().SaveAsync(saved);
        // A second instance loads, so the values must come from the file rather than from anything
        // the saving instance kept.
        var loaded = await new JsonSettingsService().LoadAsync();

        // Comparing serialized forms checks every serialized property, nested ones included, in
        // one assertion, without relying on AppSettings' own equality.
        Assert.Equal(JsonSerializer.Serialize(saved), JsonSerializer.Serialize(loaded));
    }

    /// <summary>
    /// Three cases: no file, JSON cut off mid-value, and lists written as explicit nulls. The last
    /// must not leave null lists behind but load the same defaults as a fresh AppSettings.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("{ \"theme\": ")]
    [InlineData("{ \"additionalFontFolders\": null, \"additionalFontFiles\": null }")]
    public async Task MissingMalformedOrNullListsLoadDefaults(string? content)
    {
        // The service exists before the file is changed, so LoadAsync has to read the file at call
        // time.
        var service = new JsonSettingsService();
        if (content is null)
        {
            File.Delete(SettingsPath);
        }
        else
        {
            File.WriteAllText(SettingsPath, content);
        }

        var loaded = await service.LoadAsync();

        Assert.Equal(JsonSerializer.Serialize(new AppSettings()), JsonSerializer.Serialize(loaded));
    }

    [Fact]
    public async Task PreviewAfterSaveRevertsToSavedAppearanceOnClose()
    {
        // One recorder serves as theme, language and startup service, so its two properties always
        // hold the last appearance applied.
        var recorder = new AppearanceRecorder();
        var viewModel = new SettingsViewModel(new JsonSettingsService(), recorder, recorder, recorder);
        await viewModel.InitializeCommand.ExecuteAsync(null);
        viewModel.SelectedTheme = AppTheme.Dark;
        viewModel.SelectedLanguage = AppLanguage.French;
        // After the save, Dark and French are the saved appearance.
        await viewModel.SaveCommand.ExecuteAsync(null);

        // These later choices are never saved. They differ both from the saved pair and from the
        // defaults, so the assertion can tell which state was restored.
        viewModel.SelectedTheme = AppTheme.Light;
        viewModel.SelectedLanguage = AppLanguage.Italian;
        // Restoring must apply the saved pair again, not the values from before initialization and
        // not the unsaved preview.
        viewModel.RestoreAppearancePreview();

        Assert.Equal((AppTheme.Dark, AppLanguage.French), (recorder.Theme, recorder.Language));
    }

    private sealed class AppearanceRecorder : IThemeService, ILocalizationService, IStartupService
    {
        public AppTheme Theme { get; private set; }
        public AppLanguage Language { get; private set; }
        public void ApplyTheme(AppTheme theme) => Theme = theme;
        public void ApplyLanguage(AppLanguage language) => Language = language;
        /// <summary>
        /// GetString returns the fallback and Format returns the key. The startup members report
        /// disabled and do nothing when set.
        /// </summary>
        public string GetString(string resourceKey, string fallback = "") => fallback;
        public string Format(string resourceKey, params object[] arguments) => resourceKey;
        public Task<bool> IsEnabledAsync(CancellationToken cancellationToken = default) => Task.FromResult(false);
        public Task SetEnabledAsync(bool enabled, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
