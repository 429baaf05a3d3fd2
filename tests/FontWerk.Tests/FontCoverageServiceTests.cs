/*
 * Sample-text preview and coverage: code points from text or a preset, FontCoverageService over
 * OpenTypeCmapReader against a DejaVu copy, and the covered/missing preview segments.
 */
using FontWerk.Models;
using FontWerk.Services;
using Xunit;

namespace FontWerk.Tests;

public sealed class FontCoverageServiceTests
{
    [Fact]
    public async Task SampleTextPreviewMarksMissingGlyphsInSegments()
    {
        // Six code points go in, counting the rocket's surrogate pair as one and the tab as one.
        // RequiredCount 5 shows the tab is left out, and SupportedCount 3 is A, b and c, which the
        // DejaVu copy covers.
        const string text = "Ab中c🚀\t";
        var codePoints = CharacterCoverageCodePointBuilder.FromText(text);

        var result = await new FontCoverageService().AnalyzeAsync(TestEnvironment.CopyDejaVu("DejaVuSans.ttf"), "sample", codePoints);
        // The missing set holds code points, so the builder must step through the text by code
        // point; "🚀" comes back as one segment, not two halves. Neighbouring characters with the
        // same state are joined, as "Ab" shows.
        var segments = PreviewTextSegmentBuilder.Build(text, result.MissingGlyphs.Select(g => g.CodePoint).ToHashSet());

        // Only 中 and 🚀 are missing, in the order they appear in the text.
        Assert.Equal(new[] { 0x4E2D, 0x1F680 }, result.MissingGlyphs.Select(g => g.CodePoint));
        Assert.Equal((5, 3), (result.RequiredCount, result.SupportedCount));
        Assert.Equal(new[] { ("Ab", false), ("中", true), ("c", false), ("🚀", true), ("\t", false) },
            segments.Select(s => (s.Text, s.IsMissing)));
    }

    [Fact]
    public void PresetRangesGiveSortedDistinctCheckableCodePoints()
    {
        // The two ranges overlap at 0x43 and are listed out of order, and 0x41 is given both in a
        // range and singly. The result must still list each code point once, in ascending order.
        var preset = new SampleTextPreset
        {
            Id = "latin",
            DisplayName = "Latin",
            GroupName = "Test",
            RequiredRanges = [new CodePointRange(0x43, 0x44), new CodePointRange(0x41, 0x43)],
            RequiredCodePoints = [0x09, 0x20, 0x41]
        };

        // The tab 0x09 is dropped and the space 0x20 is kept. The "xyz" argument adds nothing,
        // since no letters from 0x78 upward appear.
        Assert.Equal(new[] { 0x20, 0x41, 0x42, 0x43, 0x44 }, CharacterCoverageCodePointBuilder.FromPreset(preset, "xyz"));
    }

    [Theory]
    [InlineData("not a font")]
    [InlineData(null)]
    public async Task UnreadableOrMissingFileGivesErrorResult(string? content)
    {
        // With null content the file is never written, so the path names a missing file; otherwise
        // it holds plain text under a .ttf name.
        var path = Path.Combine(TestEnvironment.NewFolder(), "file.ttf");
        if (content is not null)
        {
            File.WriteAllText(path, content);
        }

        // Neither case throws: the failure comes back in the result with a non-empty message.
        var result = await new FontCoverageService().AnalyzeAsync(path, "set", [0x41]);

        Assert.False(result.Succeeded);
        Assert.NotEmpty(result.ErrorMessage);
    }

    [Fact]
    public async Task ChangedFileIsReadAgain()
    {
        var path = TestEnvironment.CopyDejaVu("DejaVuSans.ttf");
        var service = new FontCoverageService();
        // The first analysis must succeed completely so that the later failure can only come from
        // the changed file content.
        Assert.True((await service.AnalyzeAsync(path, "set", [0x416])).IsComplete);

        File.WriteAllText(path, "no longer a font");

        // Same service, same path: a failure here shows the changed file is read again rather than
        // answered from an earlier result.
        Assert.False((await service.AnalyzeAsync(path, "set", [0x416])).Succeeded);
    }
}
