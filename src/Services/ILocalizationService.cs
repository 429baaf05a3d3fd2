/*
 * Switches language and looks up strings by key, either with a fallback or with format arguments.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface ILocalizationService
{
    void ApplyLanguage(AppLanguage language);

    string GetString(string resourceKey, string fallback = "");

    string Format(string resourceKey, params object[] arguments);
}
