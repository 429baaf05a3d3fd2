/*
 * Decides whether a newer release exists by comparing the installed version with a JSON manifest
 * fetched over HTTPS. CheckForUpdatesAsync first settles every case that needs no network: checks
 * turned off, store or enterprise channels, any channel other than direct download, a missing or
 * non-HTTPS manifest URL, and an installed version that does not parse. Only then does it download
 * the manifest through a named HTTP client, check it with TryValidateManifest, and build a result
 * with normalized URLs and optional values. Failures are returned as result statuses, and only
 * cancellation is thrown.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using FontWerk.Models;


namespace FontWerk.Services;

/// <summary>
/// Checks an HTTPS JSON manifest for a newer FontWerk release. This
/// service never downloads or launches an installer.
/// </summary>
public sealed class ManifestUpdateService : IUpdateService
{
    /// <summary>
    /// A manifest may leave out its app name, but a name that is present must match this one,
    /// ignoring case and surrounding spaces.
    /// </summary>
    private const string ExpectedAppName = "FontWerk";
    private const string HttpClientName = "FontWerkUpdates";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IAppVersionProvider _versionProvider;
    private readonly UpdateOptions _options;

    /// <summary>
    /// All three dependencies are required, so a null fails at construction rather than during a
    /// check.
    /// </summary>
    public ManifestUpdateService(
        IHttpClientFactory httpClientFactory,
        IAppVersionProvider versionProvider,
        UpdateOptions options)
    {
        ArgumentNullException.ThrowIfNull(httpClientFactory);
        ArgumentNullException.ThrowIfNull(versionProvider);
        ArgumentNullException.ThrowIfNull(options);

        _httpClientFactory = httpClientFactory;
        _versionProvider = versionProvider;
        _options = options;
    }

    public async Task<UpdateCheckResult> CheckForUpdatesAsync(
        CancellationToken cancellationToken = default)
    {
        // The raw version string is read first so that every early return can report it.
        var currentVersion = _versionProvider.GetCurrentVersion();

        if (!_options.EnableNetworkUpdateCheck)
        {
            return CreateResult(UpdateCheckStatus.Disabled, currentVersion);
        }

        if (_options.DistributionChannel == DistributionChannel.MicrosoftStore)
        {
            return CreateResult(UpdateCheckStatus.DelegatedToStore, currentVersion);
        }

        if (_options.DistributionChannel is DistributionChannel.EnterpriseManaged)
        {
            return CreateResult(UpdateCheckStatus.DelegatedToEnterprise, currentVersion);
        }

        // Any channel still left that is not direct download has no manifest to read.
        if (_options.DistributionChannel != DistributionChannel.DirectDownload)
        {
            return CreateResult(UpdateCheckStatus.NoManifestConfigured, currentVersion);
        }

        if (!TryCreateHttpsUri(_options.ManifestUrl, out var manifestUri))
        {
            return CreateResult(
                UpdateCheckStatus.NoManifestConfigured,
                currentVersion,
                "No HTTPS update manifest URL is configured.");
        }

        // Parsing the installed version before downloading avoids a network call whose result
        // could not be compared.
        if (!SemanticVersion.TryParse(currentVersion, out var parsedCurrentVersion))
        {
            return CreateResult(
                UpdateCheckStatus.InvalidCurrentVersion,
                currentVersion,
                "The installed application version is not a valid semantic version.");
        }

        try
        {
            var httpClient = _httpClientFactory.CreateClient(HttpClientName);
            var manifest = await httpClient.GetFromJsonAsync<UpdateManifest>(
                    manifestUri,
                    cancellationToken)
                .ConfigureAwait(false);

            if (!TryValidateManifest(
                    manifest,
                    out var latestVersion,
                    out var minimumSupportedVersion,
                    out var manifestFailure))
            {
                return CreateResult(
                    UpdateCheckStatus.InvalidManifest,
                    currentVersion,
                    manifestFailure);
            }

            // A successful validation guarantees that latestVersion is set. With installed 1.2.0,
            // latest 1.4.0 and minimum 1.3.0, both flags are true and the required status wins. A
            // minimum of 1.1.0 gives UpdateAvailable instead, and installed 1.4.0 gives UpToDate.
            var updateAvailable = latestVersion!.CompareTo(parsedCurrentVersion) > 0;
            var updateRequired = minimumSupportedVersion is not null
                && parsedCurrentVersion.CompareTo(minimumSupportedVersion) < 0;

            return new UpdateCheckResult
            {
                Status = updateRequired
                    ? UpdateCheckStatus.UpdateRequired
                    : updateAvailable
                        ? UpdateCheckStatus.UpdateAvailable
                        : UpdateCheckStatus.UpToDate,
                DistributionChannel = _options.DistributionChannel,
                CurrentVersion = currentVersion,
                LatestVersion = manifest!.LatestVersion.Trim(),
                MinimumSupportedVersion = NormalizeOptionalValue(manifest.MinimumSupportedVersion),
                DownloadUrl = NormalizeHttpsUrl(manifest.DownloadUrl),
                ReleaseNotesUrl = NormalizeHttpsUrl(manifest.ReleaseNotesUrl),
                Sha256 = NormalizeOptionalValue(manifest.Sha256)
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the general handler below cannot swallow it, which means
            // this catch must stay ahead of that handler. An HttpClient timeout also arrives as
            // this exception type, so it propagates too.
            throw;
        }
        catch (System.Text.Json.JsonException exception)
        {
            // Malformed JSON is reported as an invalid manifest rather than as a download failure.
            return new UpdateCheckResult
            {
                Status = UpdateCheckStatus.InvalidManifest,
                DistributionChannel = _options.DistributionChannel,
                CurrentVersion = currentVersion,
                Exception = exception,
                DiagnosticMessage = "The update manifest is not valid JSON."
            };
        }
        catch (Exception exception)
        {
            // Network errors, non-success HTTP statuses and any other errors become Failed, with
            // the exception attached.
            return new UpdateCheckResult
            {
                Status = UpdateCheckStatus.Failed,
                DistributionChannel = _options.DistributionChannel,
                CurrentVersion = currentVersion,
                Exception = exception,
                DiagnosticMessage = "The update manifest could not be downloaded or processed."
            };
        }
    }

    /// <summary>
    /// Runs the checks in a fixed order and stops at the first failure, returning its message. The
    /// out versions are set only as far as checking got. Identity fields are checked first, then
    /// versions, then the optional fields, and each optional field passes when blank.
    /// </summary>
    private bool TryValidateManifest(
        UpdateManifest? manifest,
        out SemanticVersion? latestVersion,
        out SemanticVersion? minimumSupportedVersion,
        out string? diagnosticMessage)
    {
        latestVersion = null;
        minimumSupportedVersion = null;
        diagnosticMessage = null;

        if (manifest is null)
        {
            diagnosticMessage = "The update manifest is empty.";
            return false;
        }

        if (!IsExpectedAppName(manifest.App))
        {
            diagnosticMessage = "The update manifest targets a different application.";
            return false;
        }

        if (!IsExpectedChannel(manifest.Channel))
        {
            diagnosticMessage = "The update manifest targets a different update channel.";
            return false;
        }

        if (!SemanticVersion.TryParse(manifest.LatestVersion, out var parsedLatestVersion))
        {
            diagnosticMessage = "The update manifest does not contain a valid latestVersion value.";
            return false;
        }

        latestVersion = parsedLatestVersion;

        if (!string.IsNullOrWhiteSpace(manifest.MinimumSupportedVersion))
        {
            if (!SemanticVersion.TryParse(
                    manifest.MinimumSupportedVersion,
                    out var parsedMinimumSupportedVersion))
            {
                diagnosticMessage =
                    "The update manifest does not contain a valid minimumSupportedVersion value.";
                return false;
            }

            // A minimum above the latest release would demand an update that cannot be met, so
            // such a manifest is refused. Equal values pass.
            if (parsedMinimumSupportedVersion.CompareTo(latestVersion) > 0)
            {
                diagnosticMessage =
                    "The update manifest minimumSupportedVersion is newer than latestVersion.";
                return false;
            }

            minimumSupportedVersion = parsedMinimumSupportedVersion;
        }

        if (!IsValidOptionalReleaseDate(manifest.ReleaseDate))
        {
            diagnosticMessage = "The update manifest releaseDate must use the yyyy-MM-dd format.";
            return false;
        }

        if (!IsValidOptionalHttpsUrl(manifest.DownloadUrl))
        {
            diagnosticMessage = "The update manifest downloadUrl must be an HTTPS URL.";
            return false;
        }

        if (!IsValidOptionalHttpsUrl(manifest.ReleaseNotesUrl))
        {
            diagnosticMessage = "The update manifest releaseNotesUrl must be an HTTPS URL.";
            return false;
        }

        if (!IsValidOptionalSha256(manifest.Sha256))
        {
            diagnosticMessage =
                "The update manifest sha256 value must contain 64 hexadecimal characters.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds a result for the early exits, carrying the status, channel, version and an optional
    /// message but no manifest data.
    /// </summary>
    private UpdateCheckResult CreateResult(
        UpdateCheckStatus status,
        string? currentVersion,
        string? diagnosticMessage = null)
    {
        return new UpdateCheckResult
        {
            Status = status,
            DistributionChannel = _options.DistributionChannel,
            CurrentVersion = currentVersion,
            DiagnosticMessage = diagnosticMessage
        };
    }

    private static bool IsExpectedAppName(string? appName)
    {
        return string.IsNullOrWhiteSpace(appName)
               || string.Equals(appName.Trim(), ExpectedAppName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A blank manifest channel matches any configured one. Otherwise both sides are trimmed and
    /// compared ignoring case, so " stable " equals "Stable".
    /// </summary>
    private bool IsExpectedChannel(string? channel)
    {
        return string.IsNullOrWhiteSpace(channel)
               || string.Equals(channel.Trim(), _options.Channel.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A blank value passes. Otherwise the trimmed text must be a real calendar date written as a
    /// four-digit year, a two-digit month and a two-digit day.
    /// </summary>
    private static bool IsValidOptionalReleaseDate(string? releaseDate)
    {
        return string.IsNullOrWhiteSpace(releaseDate)
               || DateOnly.TryParseExact(
                   releaseDate.Trim(),
                   "yyyy-MM-dd",
                   System.Globalization.CultureInfo.InvariantCulture,
                   System.Globalization.DateTimeStyles.None,
                   out _);
    }

    private static bool IsValidOptionalHttpsUrl(string? url)
    {
        return string.IsNullOrWhiteSpace(url) || TryCreateHttpsUri(url, out _);
    }

    private static bool IsValidOptionalSha256(string? sha256)
    {
        if (string.IsNullOrWhiteSpace(sha256))
        {
            return true;
        }

        var candidate = sha256.Trim();

        // The trimmed value must be exactly 64 characters, each 0-9 or a-f in either case. Length
        // is tested first, so a value of the wrong length skips the scan.
        return candidate.Length == 64
               && candidate.All(character => character is
                   >= '0' and <= '9'
                   or >= 'a' and <= 'f'
                   or >= 'A' and <= 'F');
    }

    private static string? NormalizeOptionalValue(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private static string? NormalizeHttpsUrl(string? url)
    {
        // Returns the absolute URI form. An invalid or non-HTTPS value becomes null, and
        // validation has already rejected those unless they were blank.
        return TryCreateHttpsUri(url, out var uri) ? uri!.AbsoluteUri : null;
    }

    /// <summary>
    /// Trims the text and requires an absolute URI with an https scheme. A relative path or an http
    /// link returns false, and uri may still be set even though the result is false.
    /// </summary>
    private static bool TryCreateHttpsUri(string? url, out Uri? uri)
    {
        uri = null;

        return !string.IsNullOrWhiteSpace(url)
               && Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
               && uri.Scheme == Uri.UriSchemeHttps;
    }
}
