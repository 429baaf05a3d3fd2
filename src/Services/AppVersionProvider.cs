/*
 * Reports the running application's version as a display string, preferring the informational
 * version and falling back to the assembly version.
 */
using System.Reflection;

namespace FontWerk.Services;

public sealed class AppVersionProvider : IAppVersionProvider
{
    public string GetCurrentVersion()
    {
        Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        string? informationalVersion = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informationalVersion))
        {
            // Drops build metadata after the first '+', so "x.y.z+meta" yields "x.y.z"; a '+' at
            // index 0 leaves the string whole.
            int metadataSeparator = informationalVersion.IndexOf('+', StringComparison.Ordinal);
            return metadataSeparator > 0
                ? informationalVersion[..metadataSeparator]
                : informationalVersion;
        }

        return assembly.GetName().Version?.ToString(3) ?? "0.0.0";
    }
}
