/*
 * Supplies the about dialog's texts by combining attributes of the running assembly with localized
 * strings. Each property is recomputed on every read, and only the assembly reference is stored.
 * When an attribute is missing, a fixed fallback text takes its place.
 */
using System;
using System.Reflection;
using FontWerk.Services;

namespace FontWerk.ViewModels;

/// <summary>
/// Provides localized application metadata for the about dialog.
/// </summary>
public sealed class AboutViewModel
{
    /// <summary>
    /// GetEntryAssembly can return null when the process has no managed entry point, so the
    /// assembly holding this type is used instead.
    /// </summary>
    private static readonly Assembly ApplicationAssembly =
        Assembly.GetEntryAssembly() ?? typeof(AboutViewModel).Assembly;

    private readonly ILocalizationService _localizationService;

    /// <summary>
    /// Initializes the about dialog view model.
    /// </summary>
    public AboutViewModel(ILocalizationService localizationService)
    {
        ArgumentNullException.ThrowIfNull(localizationService);
        _localizationService = localizationService;
    }

    /// <summary>
    /// Gets the application name.
    /// </summary>
    public string ApplicationName =>
        ApplicationAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ??
        ApplicationAssembly.GetName().Name ??
        "FontWerk";

    /// <summary>
    /// Gets the localized application description.
    /// </summary>
    public string Description =>
        _localizationService.GetString(
            "About.Description",
            "Lokale Schriftenverwaltung für Windows.");

    /// <summary>
    /// Gets the localized application version text.
    /// </summary>
    public string VersionText =>
        _localizationService.Format("About.VersionFormat", GetApplicationVersion());

    /// <summary>
    /// Gets the localized studio text.
    /// </summary>
    public string StudioText =>
        _localizationService.Format("About.DevelopedByFormat", GetCompanyName());

    /// <summary>
    /// Gets the localized technology text.
    /// </summary>
    public string TechnologyText =>
        _localizationService.GetString("About.Technology", ".NET 10 / WPF");

    /// <summary>
    /// Gets the copyright text.
    /// </summary>
    public string CopyrightText =>
        ApplicationAssembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ??
        "Copyright © " + GetCompanyName() + " 2026";

    /// <summary>
    /// Gets the localized liability notice.
    /// </summary>
    public string LiabilityNoticeText =>
        _localizationService.GetString(
            "About.LiabilityNotice",
            "Die Nutzung erfolgt auf eigene Gefahr. Es wird keine Haftung für Schäden übernommen.");

    private static string GetCompanyName()
        => ApplicationAssembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "Velnetor Studio";

    /// <summary>
    /// Builds the text for VersionText, preferring the informational version over the numeric
    /// assembly version.
    /// </summary>
    private string GetApplicationVersion()
    {
        string? informationalVersion = ApplicationAssembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informationalVersion))
        {
            // Drops build metadata after '+', so "1.2.3+abc" becomes "1.2.3". A version without
            // '+' is returned unchanged.
            int metadataSeparatorIndex = informationalVersion.IndexOf('+');
            return metadataSeparatorIndex < 0
                ? informationalVersion
                : informationalVersion[..metadataSeparatorIndex];
        }

        // Reached only when the informational version is missing or blank.
        Version? version = ApplicationAssembly.GetName().Version;
        if (version is null)
        {
            // Without any version, the localized "unknown" text is passed to the format instead.
            return _localizationService.GetString("About.UnknownVersion", "unbekannt");
        }

        return version.Build < 0
            ? $"{version.Major}.{version.Minor}"
            : $"{version.Major}.{version.Minor}.{version.Build}";
    }
}
