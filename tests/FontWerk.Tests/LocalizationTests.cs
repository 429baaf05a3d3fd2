/*
 * Languages: each of the seven string dictionaries that ResourceDictionaryLocalizationService loads
 * holds exactly the keys the code looks up, and every text has the same format placeholders as
 * de-DE.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace FontWerk.Tests;

public sealed class LocalizationTests
{
    private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    [Theory]
    [InlineData("de-DE")]
    [InlineData("en-US")]
    [InlineData("fr-FR")]
    [InlineData("es-ES")]
    [InlineData("it-IT")]
    [InlineData("ja-JP")]
    [InlineData("zh-CN")]
    public void DictionaryHoldsTheCodeKeysWithGermanPlaceholders(string culture)
    {
        var src = FindSourceFolder();
        // Keys reach GetString and Format directly and through wrappers, switch arms and preset
        // tables, so every dotted literal such as "Status.FontsLoadedFormat" in the code counts.
        var codeKeys = Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
            .Where(path => !path.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}")
                && !path.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}"))
            .SelectMany(path => Regex.Matches(File.ReadAllText(path), "\"([A-Z][a-z]\\w*(?:\\.[A-Z]\\w*)+)\""))
            .Select(match => match.Groups[1].Value)
            .ToHashSet();

        var german = ReadStrings(src, "de-DE");
        var strings = ReadStrings(src, culture);

        Assert.Equal(codeKeys.Order(), strings.Keys.Order());
        foreach (var (key, text) in strings)
        {
            Assert.True(Placeholders(german[key]).SetEquals(Placeholders(text)), $"{culture} {key}: {text}");
        }
    }

    private static Dictionary<string, string> ReadStrings(string src, string culture) =>
        XDocument.Load(Path.Combine(src, "Resources", "Localization", $"Strings.{culture}.xaml"))
            .Root!.Elements()
            .ToDictionary(element => (string)element.Attribute(Xaml + "Key")!, element => element.Value);

    private static HashSet<int> Placeholders(string text) =>
        Regex.Matches(text, @"\{(\d+)[^{}]*\}").Select(match => int.Parse(match.Groups[1].Value)).ToHashSet();

    private static string FindSourceFolder()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "src", "FontWerk.csproj")))
        {
            directory = directory.Parent ?? throw new DirectoryNotFoundException("Repository root not found.");
        }

        return Path.Combine(directory.FullName, "src");
    }
}
