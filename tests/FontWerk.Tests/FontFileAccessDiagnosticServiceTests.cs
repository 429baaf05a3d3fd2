/*
 * File-access check: FontFileAccessDiagnosticService opens a free font copy exclusively and
 * reports a blank path, a missing file and a file held open by another stream.
 */
using FontWerk.Services;
using Xunit;

namespace FontWerk.Tests;

public sealed class FontFileAccessDiagnosticServiceTests
{
    [Fact]
    public void FreeFileCanBeOpenedExclusively()
    {
        Assert.True(new FontFileAccessDiagnosticService().CanOpenForExclusiveWrite(TestEnvironment.CopyDejaVu("DejaVuSans.ttf"), out var message));
        Assert.Null(message);
    }

    [Fact]
    public void BlankMissingAndHeldFilesAreReported()
    {
        var service = new FontFileAccessDiagnosticService();
        var path = TestEnvironment.CopyDejaVu("DejaVuSans.ttf");
        using var held = File.OpenRead(path);

        foreach (var candidate in new[] { " ", path + ".missing", path })
        {
            Assert.False(service.CanOpenForExclusiveWrite(candidate, out var message), candidate);
            Assert.False(string.IsNullOrWhiteSpace(message), candidate);
        }
    }
}
