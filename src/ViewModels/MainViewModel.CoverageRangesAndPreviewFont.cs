/*
 * Chooses the Unicode code point ranges to check for a named preset, and builds the typeface used
 * to preview a font. Every path yields a family: a missing font or blank family name gives Segoe
 * UI. A font from an outside folder is first looked up in the directory that holds its cached
 * preview file. It is matched by the candidate names from GetPreviewFamilyNameCandidates; failing
 * that, the directory's only family is used, or the candidate names are tried as URI fragments.
 * Any other font, or any failure, resolves the plain family name through the system.
 */
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontWerk.Models;
using FontWerk.Services;

namespace FontWerk.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Maps a preset id to the code point ranges it covers. Each known id yields a single range;
    /// for example "unicode-basic-latin" gives 0x20 to 0x7E. An unknown, misspelled or differently
    /// cased id gets an empty array rather than an exception, so callers see a preset that covers
    /// nothing.
    /// </summary>
    private static IReadOnlyList<CodePointRange> GetCoverageRangesForPreset(string id)
    {
        // Matching is exact and case-sensitive on the string constants, so the order of the arms
        // does not matter.
        return id switch
        {
            "unicode-basic-latin" => new[] { new CodePointRange(0x20, 0x7E) },
            "unicode-latin-1-supplement" => new[] { new CodePointRange(0xA0, 0xFF) },
            "unicode-latin-extended-a" => new[] { new CodePointRange(0x100, 0x17F) },
            "unicode-latin-extended-b" => new[] { new CodePointRange(0x180, 0x24F) },
            "unicode-ipa-extensions" => new[] { new CodePointRange(0x250, 0x2AF) },
            "unicode-spacing-modifier-letters" => new[] { new CodePointRange(0x2B0, 0x2FF) },
            "unicode-combining-diacritical-marks" => new[] { new CodePointRange(0x300, 0x36F) },
            "unicode-greek-coptic" => new[] { new CodePointRange(0x370, 0x3FF) },
            "unicode-cyrillic" => new[] { new CodePointRange(0x400, 0x4FF) },
            "unicode-cyrillic-supplement" => new[] { new CodePointRange(0x500, 0x52F) },
            "unicode-armenian" => new[] { new CodePointRange(0x530, 0x58F) },
            "unicode-hebrew" => new[] { new CodePointRange(0x590, 0x5FF) },
            "unicode-ogham" => new[] { new CodePointRange(0x1680, 0x169F) },
            "unicode-runic" => new[] { new CodePointRange(0x16A0, 0x16FF) },
            "unicode-georgian" => new[] { new CodePointRange(0x10A0, 0x10FF) },
            "unicode-combining-diacritical-marks-extended" => new[] { new CodePointRange(0x1AB0, 0x1AFF) },
            "unicode-cyrillic-extended-c" => new[] { new CodePointRange(0x1C80, 0x1C8F) },
            "unicode-georgian-extended" => new[] { new CodePointRange(0x1C90, 0x1CBF) },
            "unicode-phonetic-extensions" => new[] { new CodePointRange(0x1D00, 0x1D7F) },
            "unicode-phonetic-extensions-supplement" => new[] { new CodePointRange(0x1D80, 0x1DBF) },
            "unicode-combining-diacritical-marks-supplement" => new[] { new CodePointRange(0x1DC0, 0x1DFF) },
            "unicode-latin-extended-additional" => new[] { new CodePointRange(0x1E00, 0x1EFF) },
            "unicode-greek-extended" => new[] { new CodePointRange(0x1F00, 0x1FFF) },
            "unicode-general-punctuation" => new[] { new CodePointRange(0x2000, 0x206F) },
            "unicode-superscripts-subscripts" => new[] { new CodePointRange(0x2070, 0x209F) },
            "unicode-currency-symbols" => new[] { new CodePointRange(0x20A0, 0x20CF) },
            "unicode-combining-diacritical-marks-symbols" => new[] { new CodePointRange(0x20D0, 0x20FF) },
            "unicode-letterlike-symbols" => new[] { new CodePointRange(0x2100, 0x214F) },
            "unicode-number-forms" => new[] { new CodePointRange(0x2150, 0x218F) },
            "unicode-arrows" => new[] { new CodePointRange(0x2190, 0x21FF) },
            "unicode-mathematical-operators" => new[] { new CodePointRange(0x2200, 0x22FF) },
            "unicode-misc-technical" => new[] { new CodePointRange(0x2300, 0x23FF) },
            "unicode-control-pictures" => new[] { new CodePointRange(0x2400, 0x243F) },
            "unicode-enclosed-alphanumerics" => new[] { new CodePointRange(0x2460, 0x24FF) },
            "unicode-box-drawing" => new[] { new CodePointRange(0x2500, 0x257F) },
            "unicode-block-elements" => new[] { new CodePointRange(0x2580, 0x259F) },
            "unicode-geometric-shapes" => new[] { new CodePointRange(0x25A0, 0x25FF) },
            "unicode-misc-symbols" => new[] { new CodePointRange(0x2600, 0x26FF) },
            "unicode-dingbats" => new[] { new CodePointRange(0x2700, 0x27BF) },
            "unicode-misc-math-symbols-a" => new[] { new CodePointRange(0x27C0, 0x27EF) },
            "unicode-supplemental-arrows-a" => new[] { new CodePointRange(0x27F0, 0x27FF) },
            "unicode-supplemental-arrows-b" => new[] { new CodePointRange(0x2900, 0x297F) },
            "unicode-misc-math-symbols-b" => new[] { new CodePointRange(0x2980, 0x29FF) },
            "unicode-supplemental-math-operators" => new[] { new CodePointRange(0x2A00, 0x2AFF) },
            "unicode-misc-symbols-arrows" => new[] { new CodePointRange(0x2B00, 0x2BFF) },
            "unicode-glagolitic" => new[] { new CodePointRange(0x2C00, 0x2C5F) },
            "unicode-latin-extended-c" => new[] { new CodePointRange(0x2C60, 0x2C7F) },
            "unicode-cyrillic-extended-a" => new[] { new CodePointRange(0x2DE0, 0x2DFF) },
            "japanese-hiragana" => new[] { new CodePointRange(0x3040, 0x309F) },
            "japanese-katakana" => new[] { new CodePointRange(0x30A0, 0x30FF) },
            "cjk-common" => new[] { new CodePointRange(0x4E00, 0x9FFF) },
            "unicode-cyrillic-extended-b" => new[] { new CodePointRange(0xA640, 0xA69F) },
            "unicode-modifier-tone-letters" => new[] { new CodePointRange(0xA700, 0xA71F) },
            "unicode-latin-extended-d" => new[] { new CodePointRange(0xA720, 0xA7FF) },
            "unicode-latin-extended-e" => new[] { new CodePointRange(0xAB30, 0xAB6F) },
            "unicode-combining-half-marks" => new[] { new CodePointRange(0xFE20, 0xFE2F) },
            "unicode-latin-extended-f" => new[] { new CodePointRange(0x10780, 0x107BF) },
            "unicode-mathematical-alphanumeric-symbols" => new[] { new CodePointRange(0x1D400, 0x1D7FF) },
            "unicode-supplemental-arrows-c" => new[] { new CodePointRange(0x1F800, 0x1F8FF) },
            "unicode-cyrillic-extended-d" => new[] { new CodePointRange(0x1E030, 0x1E08F) },
            "unicode-latin-extended-g" => new[] { new CodePointRange(0x1DF00, 0x1DFFF) },
            _ => Array.Empty<CodePointRange>()
        };
    }

    private static FontFamily CreatePreviewFontFamily(FontFileInfo? font)
    {
        // Whitespace-only names are treated as missing, because building a FontFamily from them
        // would not name a real family.
        if (font is null || string.IsNullOrWhiteSpace(font.FamilyName))
        {
            return new FontFamily("Segoe UI");
        }

        // Only outside-folder fonts try the preview file; a null result from that lookup falls
        // through to the plain family name below.
        if (font.SourceKind == FontSourceKind.ExternalFolder)
        {
            var externalFontFamily = TryCreateExternalPreviewFontFamily(font);
            if (externalFontFamily is not null)
            {
                return externalFontFamily;
            }
        }

        return new FontFamily(font.FamilyName);
    }

    /// <summary>
    /// Returns null whenever the preview directory is missing or nothing in it can be resolved; the
    /// outer catch also turns any enumeration or URI failure into null.
    /// </summary>
    private static FontFamily? TryCreateExternalPreviewFontFamily(FontFileInfo font)
    {
        // Only the preview file's directory is used, because font families are enumerated per
        // folder rather than per file.
        var previewFilePath = FontPreviewCache.GetPreviewFilePath(font);
        var previewDirectory = !string.IsNullOrWhiteSpace(previewFilePath)
            ? Path.GetDirectoryName(previewFilePath)
            : null;

        if (string.IsNullOrWhiteSpace(previewDirectory) || !Directory.Exists(previewDirectory))
        {
            return null;
        }

        try
        {
            // The trailing separator makes the URI name a directory. Without it, relative
            // references such as "./#Name" would resolve against the parent folder instead.
            var baseDirectory = new Uri($"{previewDirectory}{Path.DirectorySeparatorChar}", UriKind.Absolute);
            var families = System.Windows.Media.Fonts.GetFontFamilies(baseDirectory).ToList();
            // Each family is tested against the font's name candidates; the first match wins, in
            // enumeration order.
            var matchedFamily = families.FirstOrDefault(family => MatchesFontFamily(family, font));
            if (matchedFamily is not null)
            {
                return matchedFamily;
            }

            // When no name matched but the folder holds exactly one family, that family is taken
            // as the font, which covers fonts whose stored names differ from the embedded ones.
            if (families.Count == 1)
            {
                return families[0];
            }

            // Candidates are tried in order: family name, Win32 family name, display name. Only a
            // thrown exception moves on to the next one; the first constructor that succeeds is
            // returned.
            foreach (var familyName in GetPreviewFamilyNameCandidates(font))
            {
                try
                {
                    return new FontFamily(baseDirectory, $"./#{familyName}");
                }
                catch
                {
                    // Try the next candidate name.
                }
            }
        }
        catch
        {
            // Fall back to plain family name resolution.
        }

        // Reached when the folder has several families and none matched, or when every step threw;
        // the caller then uses the system family name.
        return null;
    }

    /// <summary>
    /// Matches a family when any localized family name equals a candidate, ignoring case. Failing
    /// that, its Source must end with "#" plus a candidate; for example, a Source ending in "#Foo"
    /// matches the candidate "foo".
    /// </summary>
    private static bool MatchesFontFamily(FontFamily fontFamily, FontFileInfo font)
    {
        // Materialized once, because the candidates are enumerated again for every localized name
        // and for the Source check.
        var candidateNames = GetPreviewFamilyNameCandidates(font).ToArray();
        if (candidateNames.Length == 0)
        {
            return false;
        }

        foreach (var localizedName in fontFamily.FamilyNames.Values)
        {
            if (candidateNames.Any(candidate =>
                    string.Equals(candidate, localizedName, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
        }

        // A blank Source never matches, so a family that has no localized name match returns false
        // here.
        var source = fontFamily.Source;
        return candidateNames.Any(candidate =>
            !string.IsNullOrWhiteSpace(source) &&
            source.EndsWith($"#{candidate}", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Gathers the non-blank names a font may be known by, trimmed, with case-insensitive
    /// duplicates removed. The first spelling is kept. For example, FamilyName "Foo",
    /// Win32FamilyName "foo" and DisplayName " Foo Bold " give "Foo" and "Foo Bold".
    /// </summary>
    private static IEnumerable<string> GetPreviewFamilyNameCandidates(FontFileInfo font)
    {
        return new[]
            {
                font.FamilyName,
                font.Win32FamilyName,
                font.DisplayName
            }
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => value.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase);
    }
}
