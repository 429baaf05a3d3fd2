/*
 * Update check: ManifestUpdateService against a manifest served by a stub HTTP handler and a fixed
 * installed version, plus the cases that must be settled without any request.
 */
using System.Net;
using FontWerk.Models;
using FontWerk.Services;
using Xunit;

namespace FontWerk.Tests;

public sealed class ManifestUpdateServiceTests
{
    /// <summary>
    /// Used as the default manifest address and as the valid address in the theories below.
    /// </summary>
    private const string ManifestUrl = "https://updates.example/apps/fontwerk/stable.json";

    /// <summary>
    /// One object is both the handler and the client factory. Every client it creates sends through
    /// this same instance, so Requests counts calls across all clients.
    /// </summary>
    private sealed class StubHandler(HttpStatusCode status, string body) : HttpMessageHandler, IHttpClientFactory
    {
        public int Requests { get; private set; }

        /// <summary>
        /// disposeHandler false lets a disposed client leave the shared handler usable. The client
        /// name is ignored.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, disposeHandler: false);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Every request is counted and answered with the same status and body, whatever is
            // asked.
            Requests++;
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
        }
    }

    private sealed class FixedVersion(string version) : IAppVersionProvider
    {
        public string GetCurrentVersion() => version;
    }

    /// <summary>
    /// Without options, the check uses the direct-download channel with the https manifest address.
    /// EnableNetworkUpdateCheck stays at its default, which the first theory shows lets the request
    /// go out.
    /// </summary>
    private static Task<UpdateCheckResult> CheckAsync(StubHandler handler, string current = "1.0.0", UpdateOptions? options = null) =>
        new ManifestUpdateService(handler, new FixedVersion(current), options ?? new UpdateOptions
        {
            DistributionChannel = DistributionChannel.DirectDownload,
            ManifestUrl = ManifestUrl
        }).CheckForUpdatesAsync();

    /// <summary>
    /// 1.9.0 against 1.10.0 must give UpdateAvailable, which a text comparison would get wrong.
    /// 1.2.0 lies below the minimum 1.3.0, so the update is required. An installed version equal to
    /// the latest is up to date whatever the minimum.
    /// </summary>
    [Theory]
    [InlineData("1.9.0", "1.10.0", null, UpdateCheckStatus.UpdateAvailable)]
    [InlineData("1.2.0", "1.4.0", "1.3.0", UpdateCheckStatus.UpdateRequired)]
    [InlineData("1.4.0", "1.4.0", "1.0.0", UpdateCheckStatus.UpToDate)]
    public async Task ManifestVersionsDecideTheStatus(string current, string latest, string? minimum, UpdateCheckStatus expected)
    {
        // The $$ raw string keeps single braces as JSON and interpolates only inside double
        // braces. The minimum is written either as JSON null or as a quoted string.
        var body = $$"""{ "app": "FontWerk", "channel": "stable", "latestVersion": "{{latest}}", "minimumSupportedVersion": {{(minimum is null ? "null" : $"\"{minimum}\"")}} }""";

        var result = await CheckAsync(new StubHandler(HttpStatusCode.OK, body), current);

        // LatestVersion is taken from the manifest in every status checked here.
        Assert.Equal((expected, latest), (result.Status, result.LatestVersion));
    }

    /// <summary>
    /// A 200 response with cut-off JSON is an invalid manifest, while a 500 response is a plain
    /// failure; both count as errors.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, "{ \"latestVersion\": ", UpdateCheckStatus.InvalidManifest)]
    [InlineData(HttpStatusCode.InternalServerError, "", UpdateCheckStatus.Failed)]
    public async Task BrokenManifestOrHttpErrorIsReported(HttpStatusCode status, string body, UpdateCheckStatus expected)
    {
        var result = await CheckAsync(new StubHandler(status, body));

        Assert.Equal(expected, result.Status);
        Assert.True(result.IsError);
    }

    /// <summary>
    /// An http address counts as no manifest configured even with checks enabled. A disabled check
    /// gives Disabled. The store channel hands the check to the store even with a valid address.
    /// </summary>
    [Theory]
    [InlineData(true, DistributionChannel.DirectDownload, "http://updates.example/stable.json", UpdateCheckStatus.NoManifestConfigured)]
    [InlineData(false, DistributionChannel.DirectDownload, ManifestUrl, UpdateCheckStatus.Disabled)]
    [InlineData(true, DistributionChannel.MicrosoftStore, ManifestUrl, UpdateCheckStatus.DelegatedToStore)]
    public async Task SettledWithoutRequest(bool enabled, DistributionChannel channel, string url, UpdateCheckStatus expected)
    {
        // The "{}" body would be a nearly empty manifest, but none of these cases may ever ask for
        // it.
        var handler = new StubHandler(HttpStatusCode.OK, "{}");

        var result = await CheckAsync(handler, options: new UpdateOptions
        {
            EnableNetworkUpdateCheck = enabled,
            DistributionChannel = channel,
            ManifestUrl = url
        });

        // Zero requests shows each case is settled before any HTTP call is made.
        Assert.Equal((expected, 0), (result.Status, handler.Requests));
    }
}
