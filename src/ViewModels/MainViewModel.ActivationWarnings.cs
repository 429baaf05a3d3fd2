/*
 * Builds readable activation warnings for a font by finding other installed or temporarily active
 * fonts that share one of its names, ignoring case. Each warning names both fonts, the duplicate's
 * source and how their versions differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using FontWerk.Models;

namespace FontWerk.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private static readonly string[] SupportedDroppedFontExtensions = [".ttf", ".otf"];

    /// <summary>
    /// Runs lazily, so nothing is computed until a caller enumerates it.
    /// </summary>
    private IEnumerable<string> GetActivationConflictWarnings(FontFileInfo font)
    {
        var fontNames = GetComparableFontNames(font).ToArray();
        // Without comparable names nothing can match, so no warnings are produced.
        if (fontNames.Length == 0)
        {
            yield break;
        }

        // The same file under a differently cased path is skipped. Sorting descending on
        // IsInstalled puts installed fonts before temporary ones, and at most four are kept.
        var duplicates = _allFonts
            .Where(other => !string.Equals(other.FilePath, font.FilePath, StringComparison.OrdinalIgnoreCase))
            .Where(other => other.IsInstalled || other.IsTemporarilyActive)
            .Where(other => GetComparableFontNames(other).Intersect(fontNames, StringComparer.CurrentCultureIgnoreCase).Any())
            .OrderByDescending(other => other.IsInstalled)
            .ThenBy(other => other.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .Take(4);

        foreach (var duplicate in duplicates)
        {
            // Versions differing only in case count as equal; a blank version prints as "-".
            var versionDetail = !string.Equals(font.Version, duplicate.Version, StringComparison.OrdinalIgnoreCase)
                ? _localizationService.Format(
                    "Font.Activation.ConflictVersionFormat",
                    string.IsNullOrWhiteSpace(font.Version) ? "-" : font.Version,
                    string.IsNullOrWhiteSpace(duplicate.Version) ? "-" : duplicate.Version)
                : _localizationService.GetString("Font.Activation.ConflictSameVersion", "gleiche/keine Versionsangabe");

            yield return _localizationService.Format(
                "Font.Activation.ConflictItemFormat",
                font.DisplayName,
                duplicate.DisplayName,
                GetLocalizedSourceName(duplicate.SourceKind),
                versionDetail);
        }
    }
}
