namespace FontWerk.Services;

/// <summary>
/// Provides the current application version used by update decisions.
/// </summary>
public interface IAppVersionProvider
{
    /// <summary>
    /// Returns the current application version.
    /// </summary>
    string GetCurrentVersion();
}
