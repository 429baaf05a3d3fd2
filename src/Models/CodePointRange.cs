namespace FontWerk.Models;

/// <summary>Represents an inclusive Unicode code-point range.</summary>
/// <param name="Start">The first code point in the range.</param>
/// <param name="End">The last code point in the range.</param>
public readonly record struct CodePointRange(int Start, int End);
