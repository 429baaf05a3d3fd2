/*
 * Points the roaming application-data folder (XDG_CONFIG_HOME on Linux) at a fresh temporary
 * folder before any test runs, so settings, the folder library and logs never touch the real one,
 * and copies the DejaVu test fonts into temporary folders.
 */
using System.Runtime.CompilerServices;

namespace FontWerk.Tests;

internal static class TestEnvironment
{
    public static string Root { get; } = Path.Combine(Path.GetTempPath(), "FontWerk.Tests", Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        // .NET returns an empty application-data path for a folder that does not exist.
        var config = Directory.CreateDirectory(Path.Combine(Root, "config")).FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
    }

    /// <summary>Creates a new empty folder under the test root.</summary>
    public static string NewFolder()
    {
        var path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Copies a font of Debian's fonts-dejavu-core into the folder, or into a new one, and returns
    /// the copy's path.
    /// </summary>
    public static string CopyDejaVu(string fileName, string? folder = null)
    {
        var path = Path.Combine(folder ?? NewFolder(), fileName);
        File.Copy(Path.Combine("/usr/share/fonts/truetype/dejavu", fileName), path);
        return path;
    }
}
