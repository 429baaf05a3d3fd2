/*
 * Reads and writes the whole AppSettings object as one unit, both asynchronously with an optional
 * cancellation token.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface ISettingsService
{
    /// <summary>
    /// Loads persisted settings.
    /// </summary>
    Task<AppSettings> LoadAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Persists the provided settings snapshot.
    /// </summary>
    Task SaveAsync(
        AppSettings settings,
        CancellationToken cancellationToken = default);
}
