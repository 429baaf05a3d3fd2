/*
 * Builds the sorted, duplicate-free list of code points a font must cover, either from a preset's
 * declared ranges and code points or from arbitrary text. Every candidate passes one filter that
 * keeps only valid scalar values that are not control, format, surrogate or unassigned, so a tab
 * never counts against a font.
 */
using System.Globalization;
using System.Text;
using FontWerk.Models;

namespace FontWerk.Services;

internal static class CharacterCoverageCodePointBuilder
{
    public static IReadOnlyList<int> FromPreset(
        SampleTextPreset preset,
        string fallbackText)
    {
        if (preset is null || preset.IsCustom)
        {
            return FromText(fallbackText);
        }

        SortedSet<int> codePoints = [];
        foreach (CodePointRange range in preset.RequiredRanges)
        {
            AddRange(codePoints, range);
        }

        foreach (int codePoint in preset.RequiredCodePoints)
        {
            AddIfCheckable(codePoints, codePoint);
        }

        // A preset whose ranges and code points yield nothing checkable is judged by the
        // characters of its sample text instead.
        if (codePoints.Count == 0)
        {
            foreach (int codePoint in FromText(preset.SampleText))
            {
                codePoints.Add(codePoint);
            }
        }

        return codePoints.ToArray();
    }

    public static IReadOnlyList<int> FromText(string text)
    {
        SortedSet<int> codePoints = [];
        if (string.IsNullOrEmpty(text))
        {
            return Array.Empty<int>();
        }

        // For example, the text A, a, tab, A yields [0x41, 0x61]: the tab is a control character
        // and the repeated A is kept once.
        foreach (Rune rune in text.EnumerateRunes())
        {
            AddIfCheckable(codePoints, rune.Value);
        }

        return codePoints.ToArray();
    }

    private static void AddRange(SortedSet<int> codePoints, CodePointRange range)
    {
        // The range is clamped to the code space, so -5 to 0x41 walks 0 to 0x41 and keeps only
        // 0x20 through 0x41; an inverted range adds nothing.
        int start = Math.Max(0, range.Start);
        int end = Math.Min(0x10FFFF, range.End);
        for (int codePoint = start; codePoint <= end; codePoint++)
        {
            AddIfCheckable(codePoints, codePoint);
        }
    }

    private static void AddIfCheckable(SortedSet<int> codePoints, int codePoint)
    {
        if (IsCheckableCodePoint(codePoint))
        {
            codePoints.Add(codePoint);
        }
    }

    private static bool IsCheckableCodePoint(int codePoint)
    {
        if (!Rune.IsValid(codePoint))
        {
            return false;
        }

        string value = new Rune(codePoint).ToString();
        UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(value, 0);
        return category is not (UnicodeCategory.Control
            or UnicodeCategory.Format
            or UnicodeCategory.Surrogate
            or UnicodeCategory.OtherNotAssigned);
    }
}
