/*
 * Browse fonts: DiscoverAsync over an extra folder of DejaVu copies, a broken font and a non-font
 * file, and DiscoverFilesAsync over a list of single files.
 */
using System.Security.Cryptography;
using FontWerk.Models;
using FontWerk.Services;
using Xunit;

namespace FontWerk.Tests;

public sealed class FontDiscoveryServiceTests
{
    [Fact]
    public async Task DiscoverAsyncListsEachFileOnceWithMetadataOrError()
    {
        var folder = TestEnvironment.NewFolder();
        var book = TestEnvironment.CopyDejaVu("DejaVuSans.ttf", folder);
        TestEnvironment.CopyDejaVu("DejaVuSans-Bold.ttf", folder);
        // Five bytes under a .ttf name that cannot be read as a font. The file is still listed,
        // with an error.
        File.WriteAllBytes(Path.Combine(folder, "broken.ttf"), [0, 1, 0, 0, 7]);
        // A file without a font extension, which must not appear in the result at all.
        File.WriteAllText(Path.Combine(folder, "readme.txt"), "no font");

        // The book copy is reached both through the folder and through the second argument, and
        // the expected list still has it once.
        var fonts = await new FontDiscoveryService().DiscoverAsync([folder], [book]);

        // broken.ttf sorts before the names starting with an upper-case D, so the order does not
        // follow ordinal, case-sensitive comparison.
        Assert.Equal(new[] { "broken.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans.ttf" }, fonts.Select(f => f.FileName));
        Assert.All(fonts, f => Assert.Equal(FontSourceKind.ExternalFolder, f.SourceKind));
        Assert.False(string.IsNullOrEmpty(fonts[0].Error));
        // An unreadable file still gets a family name, its file name without extension, and an
        // empty PostScript name.
        Assert.Equal(("broken", ""), (fonts[0].FamilyName, fonts[0].PostScriptName));
        var regular = fonts[2];
        Assert.Equal(("DejaVu Sans", "Book", "Version 2.37", "DejaVuSans", ""),
            (regular.FamilyName, regular.FaceName, regular.Version, regular.PostScriptName, regular.Error));
        // The hash is compared as upper-case hex, the form Convert.ToHexString gives, over the
        // whole file's bytes.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(book))), regular.Sha256Hash);
        Assert.Equal(("Bold", "DejaVuSans-Bold"), (fonts[1].FaceName, fonts[1].PostScriptName));
    }

    [Fact]
    public async Task DiscoverFilesAsyncReadsOnlyTheGivenFontFiles()
    {
        var folder = TestEnvironment.NewFolder();
        var serif = TestEnvironment.CopyDejaVu("DejaVuSerif.ttf", folder);
        TestEnvironment.CopyDejaVu("DejaVuSans.ttf", folder);
        var text = Path.Combine(folder, "notes.txt");
        File.WriteAllText(text, "no font");

        // Three inputs: a real font, a text file and a path that does not exist. Only the font may
        // come back, and neither of the other two may throw.
        var fonts = await new FontDiscoveryService().DiscoverFilesAsync([serif, text, Path.Combine(folder, "gone.ttf")]);

        var font = Assert.Single(fonts);
        // Files handed over one by one are tagged with the same source kind as fonts found in a
        // folder.
        Assert.Equal(("DejaVu Serif", FontSourceKind.ExternalFolder), (font.FamilyName, font.SourceKind));
    }
}
