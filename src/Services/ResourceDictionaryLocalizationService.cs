/*
 * Switches the interface language by setting the thread's cultures and swapping the merged string
 * dictionary, and looks up localized strings in application resources.
 */
using System.Globalization;
using System.Windows;
using FontWerk.Models;

namespace FontWerk.Services;

public sealed class ResourceDictionaryLocalizationService : ILocalizationService
{
    /// <summary>
    /// Any value without its own case maps to de-DE; both cultures change, so number and date
    /// formatting follow the language too.
    /// </summary>
    public void ApplyLanguage(AppLanguage language)
    {
        const string marker = "Resources/Localization/Strings.";
        var culture = language switch 
        { 
            AppLanguage.English => "en-US", 
            AppLanguage.French => "fr-FR", 
            AppLanguage.Spanish => "es-ES", 
            AppLanguage.Italian => "it-IT", 
            AppLanguage.Japanese => "ja-JP", 
            AppLanguage.SimplifiedChinese => "zh-CN", 
            _ => "de-DE" 
        };
        var cultureInfo = CultureInfo.GetCultureInfo(culture);
        CultureInfo.CurrentCulture = cultureInfo;
        CultureInfo.CurrentUICulture = cultureInfo;
        ReplaceDictionary(marker, $"Resources/Localization/Strings.{culture}.xaml");
    }

    public string GetString(string resourceKey, string fallback = "")
    {
        // A missing key, a non-string resource or no running application returns the fallback, or
        // the key itself when the fallback is blank.
        if (Application.Current?.TryFindResource(resourceKey) is string value) return value;
        return string.IsNullOrWhiteSpace(fallback) ? resourceKey : fallback;
    }

    public string Format(string resourceKey, params object[] arguments)
    {
        var format = GetString(resourceKey);
        // A malformed template returns the template unformatted; for example, "{0} page(s)" with 3
        // gives "3 page(s)".
        try { return string.Format(CultureInfo.CurrentCulture, format, arguments); }
        catch (FormatException) { return format; }
    }

    /// <summary>
    /// Only the first dictionary whose source contains the marker is removed, and the new one goes
    /// to index 0, where later merged dictionaries override any key they share with it.
    /// </summary>
    private static void ReplaceDictionary(string marker, string relativePath)
    {
        var dictionaries = Application.Current.Resources.MergedDictionaries;
        var existing = dictionaries.FirstOrDefault(dictionary => dictionary.Source?.OriginalString.Contains(marker, StringComparison.OrdinalIgnoreCase) == true);
        if (existing is not null) dictionaries.Remove(existing);
        dictionaries.Insert(0, new ResourceDictionary { Source = new Uri(relativePath, UriKind.Relative) });
    }
}
