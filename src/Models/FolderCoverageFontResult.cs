/*
 * Carries one font's result from a folder glyph coverage check and derives the display values a
 * result list binds to. Success depends only on ErrorMessage being empty or blank. Completeness
 * additionally requires no missing glyphs. The text, glyph and brush properties all branch on
 * these two flags, with failure taking precedence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace FontWerk.Models;

/// <summary>
/// Represents the coverage result of one font against the shared folder glyph set.
/// </summary>
public sealed class FolderCoverageFontResult
{
    /// <summary>
    /// Gets the user-facing display name of the font.
    /// </summary>
    public required string DisplayName { get; init; }

    /// <summary>
    /// Gets the absolute font file path.
    /// </summary>
    public required string FilePath { get; init; }

    /// <summary>
    /// Gets the number of unique required glyphs.
    /// </summary>
    public int RequiredCount { get; init; }

    /// <summary>
    /// Gets the number of required glyphs supported by the font.
    /// </summary>
    public int SupportedCount { get; init; }

    /// <summary>
    /// Gets the coverage percentage from 0 to 100.
    /// </summary>
    public double CoveragePercent { get; init; }

    /// <summary>
    /// Gets the missing glyphs for this font.
    /// </summary>
    public IReadOnlyList<MissingGlyphInfo> MissingGlyphs { get; init; } =
        [];

    /// <summary>
    /// Gets a non-empty message when metadata could not be loaded.
    /// </summary>
    public string ErrorMessage { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether coverage metadata was loaded successfully.
    /// </summary>
    public bool Succeeded => string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>
    /// Gets a value indicating whether all required glyphs were found.
    /// </summary>
    public bool IsComplete => Succeeded && MissingGlyphs.Count == 0;

    /// <summary>
    /// Gets the compact coverage text.
    /// </summary>
    public string CoverageText => Succeeded
        ? string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            "{0} / {1} ({2:0.#} %)",
            SupportedCount,
            RequiredCount,
            CoveragePercent)
        : ErrorMessage;

    /// <summary>
    /// Gets a short preview of missing glyphs.
    /// </summary>
    public string MissingPreviewText
    {
        // Failure shows the error message and a complete font shows nothing; otherwise up to 24
        // missing glyphs appear as display text plus Unicode notation, joined with commas.
        get
        {
            if (!Succeeded)
            {
                return ErrorMessage;
            }

            if (MissingGlyphs.Count == 0)
            {
                return string.Empty;
            }

            const int MaximumPreviewCount = 24;
            IEnumerable<string> previewGlyphs = MissingGlyphs
                .Take(MaximumPreviewCount)
                .Select(glyph => $"{glyph.DisplayText} {glyph.UnicodeNotation}");
            string preview = string.Join(", ", previewGlyphs);
            // With 30 missing glyphs this is 6, giving the first 24 and a suffix of … (+6); with
            // 24 or fewer it is zero or negative and no suffix is added.
            int remainingCount = MissingGlyphs.Count - MaximumPreviewCount;

            return remainingCount <= 0
                ? preview
                : $"{preview} … (+{remainingCount})";
        }
    }

    /// <summary>
    /// Gets the status glyph shown in the result list.
    /// </summary>
    public string StatusGlyph
    {
        get
        {
            // Failure is checked first because IsComplete is already false for failed results, and
            // they would otherwise get the warning glyph.
            if (!Succeeded)
            {
                return "!";
            }

            return IsComplete ? "✓" : "⚠";
        }
    }

    /// <summary>
    /// Gets the accessible status color.
    /// </summary>
    public Brush StatusBrush
    {
        get
        {
            // Same order as StatusGlyph: red for failure, green for complete, orange for partial
            // coverage.
            if (!Succeeded)
            {
                return Brushes.Firebrick;
            }

            return IsComplete ? Brushes.ForestGreen : Brushes.DarkOrange;
        }
    }
}
