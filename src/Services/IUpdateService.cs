/*
 * Runs one asynchronous update check and returns its result object.
 */
using FontWerk.Models;

namespace FontWerk.Services;

/// <summary>
/// Checks for application updates.
/// </summary>
public interface IUpdateService
{
    Task<UpdateCheckResult> CheckForUpdatesAsync(
        CancellationToken cancellationToken = default);
}
