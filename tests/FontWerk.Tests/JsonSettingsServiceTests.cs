/*
 * Settings: JsonSettingsService saves settings.json under the test's roaming app-data folder and
 * loads it back; a missing or malformed file loads the defaults.
 */
using System.Text.Json;
using FontWerk.Models;
using FontWerk.Services;
using Xunit;

namespace FontWerk.Tests;

public sealed class JsonSettingsServiceTests
{
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velnetor Studio", "FontWerk", "settings.json");

    [Fact]
    public async Task SavedSettingsLoadBackFromNewInstance()
    {
        var saved = new AppSettings
        {
            Language = AppLanguage.Japanese,
            Theme = AppTheme.Dark,
            AdditionalFontFolders = ["/fonts/a", "/fonts/b"],
            AdditionalFontFiles = ["/fonts/c.otf"],
            MainWindowPlacement = new WindowPlacementSettings { Left = 10, Top = 20, Width = 800, Height = 600, IsMaximized = true }
        };

        await new JsonSettingsService().SaveAsync(saved);
        var loaded = await new JsonSettingsService().LoadAsync();

        Assert.Equal(JsonSerializer.Serialize(saved), JsonSerializer.Serialize(loaded));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ \"theme\": ")]
    [InlineData("{ \"additionalFontFolders\": null, \"additionalFontFiles\": null }")]
    public async Task MissingMalformedOrNullListsLoadDefaults(string? content)
    {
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
}
