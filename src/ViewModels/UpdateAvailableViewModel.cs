/*
 * Presents one update-check result to a dialog. Every visible text is looked up through the
 * localization service on each read and keyed by the result's status, so nothing is cached and the
 * strings follow the language that is current when they are bound.
 */
using FontWerk.Models;
using FontWerk.Services;

namespace FontWerk.ViewModels;

public sealed class UpdateAvailableViewModel
{
    private readonly ILocalizationService _localizationService;

    public UpdateAvailableViewModel(
        UpdateCheckResult update,
        ILocalizationService localizationService)
    {
        // Both are required, because every property below dereferences them.
        ArgumentNullException.ThrowIfNull(update);
        ArgumentNullException.ThrowIfNull(localizationService);

        Update = update;
        _localizationService = localizationService;
    }

    public UpdateCheckResult Update { get; }

    public string Title =>
        _localizationService.GetString(TitleResourceKey);

    public string Description =>
        _localizationService.GetString(DescriptionResourceKey);

    /// <summary>
    /// When no latest version is known, only the current version is shown; otherwise both versions
    /// go into the two-argument format.
    /// </summary>
    public string VersionText =>
        string.IsNullOrWhiteSpace(Update.LatestVersion)
            ? _localizationService.Format("Update.CurrentVersionFormat", Update.CurrentVersion)
            : _localizationService.Format("Update.VersionFormat", Update.CurrentVersion, Update.LatestVersion);

    /// <summary>
    /// The dismiss button reads as a postponement only when an update exists.
    /// </summary>
    public string CloseButtonText =>
        _localizationService.GetString(Update.IsUpdateAvailable ? "Update.LaterButton" : "Update.CloseButton");

    public bool HasDownloadUrl =>
        !string.IsNullOrWhiteSpace(Update.DownloadUrl);

    public bool HasReleaseNotesUrl =>
        !string.IsNullOrWhiteSpace(Update.ReleaseNotesUrl);

    /// <summary>
    /// Any status not listed falls back to a generic title key, and the description below falls
    /// back to an unknown-status key.
    /// </summary>
    private string TitleResourceKey => Update.Status switch
    {
        UpdateCheckStatus.UpdateRequired => "Update.RequiredTitle",
        UpdateCheckStatus.UpdateAvailable => "Update.AvailableTitle",
        UpdateCheckStatus.InvalidManifest => "Update.InvalidManifestTitle",
        UpdateCheckStatus.InvalidCurrentVersion => "Update.InvalidCurrentVersionTitle",
        UpdateCheckStatus.Failed => "Update.FailedTitle",
        _ => "Update.MessageBoxTitle",
    };

    private string DescriptionResourceKey => Update.Status switch
    {
        UpdateCheckStatus.UpdateRequired => "Update.RequiredDescription",
        UpdateCheckStatus.UpdateAvailable => "Update.AvailableDescription",
        UpdateCheckStatus.InvalidManifest => "Update.InvalidManifestDescription",
        UpdateCheckStatus.InvalidCurrentVersion => "Update.InvalidCurrentVersionDescription",
        UpdateCheckStatus.Failed => "Update.FailedDescription",
        _ => "Update.Status.Unknown",
    };
}
