/*
 * Points the roaming application-data folder (XDG_CONFIG_HOME on Linux) at a fresh temporary
 * folder before any test runs, so settings, the folder library and logs never touch the real one.
 */
using System.Runtime.CompilerServices;

namespace FontWerk.Tests;

internal static class TestEnvironment
{
    public static string Root { get; } = Path.Combine(Path.GetTempPath(), "FontWerk.Tests", Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
    }

    /// <summary>Creates a new empty folder under the test root.</summary>
    public static string NewFolder()
    {
        var path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
