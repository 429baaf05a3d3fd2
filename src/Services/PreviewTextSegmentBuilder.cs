/*
 * Splits text into consecutive segments, each flagged by whether its code points appear in the
 * given set of missing code points, so runs of missing and covered characters alternate in their
 * original order.
 */
using System.Text;
using FontWerk.Models;

namespace FontWerk.Services;

/// <summary>
/// Splits preview text into neighbouring uncovered and covered segments.
///
/// Why this exists:
/// WPF does not know which exact codepoints the embedded font contains.
/// GlyphTypeface.CharacterToGlyphMap only tells us which glyphs WPF can enumerate,
/// not reliably which arbitrary text characters are backed by the document font.
///
/// This class keeps FontWerk itself completely license-neutral:
/// it only classifies user text, but never inspects/displays font outlines or raw font code.
/// Missing segments can still render using the application fallback font, while covered
/// segments render using only the selected document font.
/// </summary>
internal static class PreviewTextSegmentBuilder
{
    /// <summary>
    /// Walks the text one Unicode scalar at a time, so a surrogate pair such as an emoji is tested
    /// as a single code point, while ill-formed UTF-16 is enumerated as U+FFFD. For example, "Aé😀"
    /// with only U+1F600 missing gives a covered "Aé" followed by a missing "😀"; null or empty text
    /// yields an empty list.
    /// </summary>
    public static IReadOnlyList<PreviewTextSegment> Build(string text, IReadOnlySet<int> missingCodePoints)
    {
        if (string.IsNullOrEmpty(text))
        {
            return [];
        }

        var segments = new List<PreviewTextSegment>();
        var builder = new StringBuilder();
        // Stays null until the first rune, so the first character never closes an empty segment.
        bool? currentMissing = null;

        foreach (var rune in text.EnumerateRunes())
        {
            var isMissing = missingCodePoints.Contains(rune.Value);

            if (currentMissing.HasValue && currentMissing.Value != isMissing)
            {
                segments.Add(new PreviewTextSegment
                {
                    Text = builder.ToString(),
                    IsMissing = currentMissing.Value
                });

                builder.Clear();
            }

            currentMissing = isMissing;
            builder.Append(rune.ToString());
        }

        if (builder.Length > 0)
        {
            segments.Add(new PreviewTextSegment
            {
                Text = builder.ToString(),
                IsMissing = currentMissing ?? false
            });
        }

        return segments;
    }
}
