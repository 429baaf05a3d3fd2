namespace FontWerk.Models;

/// <summary>Represents one selectable UI language.</summary>
/// <param name="Language">The persisted language value.</param>
/// <param name="DisplayName">The display name shown in settings.</param>
public sealed record AppLanguageOption(AppLanguage Language, string DisplayName);
