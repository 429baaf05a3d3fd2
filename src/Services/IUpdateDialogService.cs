/*
 * Shows the result of a finished update check to the user.
 */
using FontWerk.Models;

namespace FontWerk.Services;

/// <summary>
/// Displays update-check results.
/// </summary>
public interface IUpdateDialogService
{
    void ShowUpdateCheckResult(UpdateCheckResult result);
}
