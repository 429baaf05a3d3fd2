/*
 * Reads and sets one boolean switch, both asynchronously with an optional cancellation token.
 */
namespace FontWerk.Services;

public interface IStartupService
{
    Task<bool> IsEnabledAsync(
        CancellationToken cancellationToken = default);

    Task SetEnabledAsync(
        bool enabled,
        CancellationToken cancellationToken = default);
}
