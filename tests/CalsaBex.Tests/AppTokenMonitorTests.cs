using System.Net;
using System.Net.Sockets;
using System.Text;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.Orleans;
using Microsoft.Extensions.Logging.Abstractions;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.OpenCode;
using Volo.Abp;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>
/// Token monitor, Magpie and OpenCode runtime services of the application part.
/// </summary>
public class AppTokenMonitorTests
{
    private sealed class Answering(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(answer(request));
    }

    private sealed class Factory(HttpMessageHandler handler) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(handler, disposeHandler: false);
    }

    private sealed class Settings(TokenMonitorRuntimeSettings settings) : IFrontendConfigTokenMonitorStore
    {
        public Task<TokenMonitorRuntimeSettings> GetRuntimeSettingsAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(settings);
    }

    private sealed class Sink : ITokenMonitorHistorySink
    {
        public List<TokenMonitorHistorySampleRecord> Samples { get; } = [];

        public Task RecordAsync(TokenMonitorHistorySampleRecord sample, CancellationToken cancellationToken)
        {
            lock (Samples) Samples.Add(sample);
            return Task.CompletedTask;
        }
    }

    private sealed class NoEnvironment : IRuntimeEnvironmentResolver
    {
        public Task<IReadOnlyDictionary<string, string>> ResolveAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyDictionary<string, string>>(new Dictionary<string, string>());
    }

    private sealed class MagpieSection : IFrontendConfigMagpieStore
    {
        public MagpieServiceSettingsSnapshot? Stored { get; private set; }

        public Task<MagpieServiceSettingsSnapshot> GetMagpieServiceAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(Stored!);

        public Task SaveMagpieServiceAsync(MagpieServiceSettingsSnapshot snapshot, CancellationToken cancellationToken = default)
        {
            Stored = snapshot;
            return Task.CompletedTask;
        }
    }

    private static HttpResponseMessage Json(HttpStatusCode status, string body)
        => new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    private static HttpResponseMessage HostHub(HttpRequestMessage request)
        => request.Headers.TryGetValues(TokenMonitorHostHubQuotaReader.ManagementKeyHeader, out var keys) && keys.Single() == "secret"
            ? Json(HttpStatusCode.OK, """{"periods":{"today":{"totalTokens":120,"costUsd":0.5}},"devices":[{"id":"desk"}]}""")
            : Json(HttpStatusCode.Unauthorized, """{"error":"management key required"}""");

    private static TokenMonitorUsageMonitor Monitor(TokenMonitorRuntimeSettings settings, Sink sink)
    {
        var factory = new Factory(new Answering(HostHub));
        return new TokenMonitorUsageMonitor(
            new Settings(settings),
            new TokenMonitorTokscaleLocator(new NoEnvironment()),
            new TokenMonitorTokscaleReader(new TokenMonitorTokscaleLocator(new NoEnvironment()), new TokscaleProcessRunner()),
            new TokenMonitorMagpieReader(factory, NullLogger<TokenMonitorMagpieReader>.Instance),
            new TokenMonitorHostHubReader(factory, NullLogger<TokenMonitorHostHubReader>.Instance),
            new TokenMonitorUsageReader(new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build(), TimeProvider.System,
                NullLogger<TokenMonitorUsageReader>.Instance),
            new TokenMonitorHistoryRecorder(sink, NullLogger<TokenMonitorHistoryRecorder>.Instance),
            TimeProvider.System,
            NullLogger<TokenMonitorUsageMonitor>.Instance);
    }

    [Fact]
    public async Task Monitor_reads_the_host_hub_publishes_the_snapshot_and_records_history()
    {
        var sink = new Sink();
        var settings = new TokenMonitorRuntimeSettings(true, "http://hub.test", "secret",
            UsageSelection: TokenMonitorUsageSelection.hostHub, QuotaSelection: TokenMonitorQuotaSelection.hostHub);
        var monitor = Monitor(settings, sink);

        await monitor.ApplyAsync(settings);

        var latest = monitor.Latest;
        Assert.Equal((TokenMonitorUsageStatus.ok, TokenMonitorUsageSource.hostHub, 120L, 0.5m, 1L),
            (latest.Status, latest.Source, latest.TotalTokens, latest.CostUsd, latest.SnapshotVersion));
        Assert.Equal(TokenMonitorUsageStatus.unconfigured, latest.QuotaStatus);
        for (var i = 0; i < 50 && sink.Samples.Count == 0; i++) await Task.Delay(20);
        Assert.Equal(120L, Assert.Single(sink.Samples).TotalTokens);

        await monitor.ApplyAsync(settings);
        Assert.Equal(1L, monitor.Latest.SnapshotVersion);
    }

    [Fact]
    public async Task Host_hub_refusing_the_secret_is_a_failed_read_for_an_unauthorized_key()
    {
        var reader = new TokenMonitorHostHubReader(new Factory(new Answering(HostHub)), NullLogger<TokenMonitorHostHubReader>.Instance);

        var result = await reader.ReadStatsAsync(new HostHubConnection("http://hub.test", "wrong"));

        Assert.Equal((TokenMonitorUsageStatus.readFailed, TokenMonitorFailureReason.unauthorized),
            (result.Usage.Status, result.Usage.FailureReason));
    }

    [Fact]
    public void Sources_fall_back_in_auto_and_report_an_explicit_source_that_is_not_configured()
    {
        var auto = TokenMonitorSourceResolver.Resolve(new TokenMonitorRuntimeSettings(true, MagpieAddress: "http://m.test"), false);
        var explicitHub = TokenMonitorSourceResolver.Resolve(
            new TokenMonitorRuntimeSettings(true, UsageSelection: TokenMonitorUsageSelection.hostHub), true);
        var disabled = TokenMonitorSourceResolver.Resolve(new TokenMonitorRuntimeSettings(false, MagpieAddress: "http://m.test"), true);

        Assert.Equal(new TokenMonitorUsageChoice(TokenMonitorUsageSource.magpie, null), auto.Usage);
        Assert.Equal(new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.magpie, null), auto.Quota);
        Assert.Equal(new TokenMonitorUsageChoice(TokenMonitorUsageSource.hostHub, TokenMonitorUsageStatus.unconfigured), explicitHub.Usage);
        Assert.Equal(TokenMonitorUsageStatus.disabled, disabled.Usage.PresetStatus);
    }

    [Fact]
    public async Task Magpie_catalog_fetch_lists_the_gateway_models_and_reports_a_refused_key()
    {
        var fetcher = new MagpieCatalogFetcher(new Factory(new Answering(request =>
                request.Headers.Authorization?.Parameter == "key"
                    ? Json(HttpStatusCode.OK, """{"object":"list","data":[{"id":"anthropic/sonnet","context_length":200000},{"id":""}]}""")
                    : Json(HttpStatusCode.Unauthorized, "{}"))),
            NullLogger<MagpieCatalogFetcher>.Instance);

        var listed = await fetcher.FetchGenericAsync("http://127.0.0.1:3425", "claude", "key");
        var refused = await fetcher.FetchGenericAsync("http://127.0.0.1:3425", "claude", "other");

        var entry = Assert.Single(listed.Entries);
        Assert.Equal(("anthropic/sonnet", 200000), (entry.Id, entry.ContextLength!.Value));
        Assert.True(listed.IsUsable);
        Assert.Equal((MagpieFetchKind.Unauthorized, false), (refused.Kind, refused.IsUsable));
    }

    [Fact]
    public async Task Magpie_settings_keep_the_stored_key_when_none_is_given_and_reject_a_bad_address()
    {
        var section = new MagpieSection();
        var service = new MagpieServiceSettingsService(new MagpieServiceConfigurationStore(section));

        await service.SaveConfigurationAsync(new SaveMagpieServiceConfigurationDto { BaseUrl = "127.0.0.1:3425", ApiKey = "key" });
        var kept = await service.SaveConfigurationAsync(new SaveMagpieServiceConfigurationDto { BaseUrl = "http://127.0.0.1:3426" });

        Assert.Equal(("http://127.0.0.1:3426", true, "key"), (kept.BaseUrl, kept.HasApiKey, section.Stored!.ApiKey));
        await Assert.ThrowsAsync<UserFriendlyException>(() =>
            service.SaveConfigurationAsync(new SaveMagpieServiceConfigurationDto { BaseUrl = "http://user@host:1" }));
        var cleared = await service.SaveConfigurationAsync(new SaveMagpieServiceConfigurationDto { BaseUrl = "http://h:1", ClearApiKey = true });
        Assert.False(cleared.HasApiKey);
    }

    [Fact]
    public async Task OpenCode_warmup_attaches_to_a_healthy_server_and_a_missing_executable_is_reported()
    {
        using var server = new HttpListener();
        var port = FreePort();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        _ = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            var body = Encoding.UTF8.GetBytes(context.Request.Url!.AbsolutePath == "/global/health"
                ? """{"healthy":true,"version":"1.2.3"}"""
                : "{}");
            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/global/health" ? 200 : 404;
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        await using var host = new OpenCodeStandaloneServerHost();
        var coordinator = new OpenCodeRuntimeCoordinator(NullLogger<OpenCodeRuntimeCoordinator>.Instance,
            new InMemoryOpenCodeRuntimeStatusStore(), new OpenCodeStandaloneServerClient(host));

        var attached = await coordinator.WarmupAsync(new OpenCodeSettings { BaseUri = $"http://127.0.0.1:{port}/" });
        var missing = await coordinator.WarmupAsync(new OpenCodeSettings { ExecutablePath = "/nonexistent/opencode" });

        Assert.Equal((OpenCodeRuntimeStatusKind.Ready, "ready", "attach", false),
            (attached.Status, attached.LifecycleStage, attached.ExecutionProfile, attached.OwnsRuntime));
        Assert.Equal((OpenCodeRuntimeStatusKind.Unhealthy, "owned_runtime"), (missing.Status, missing.LifecycleStage));
        Assert.Contains("OpenCode executable is missing or was not found", missing.LastError);
        Assert.Equal(attached.LastSucceededAt, missing.LastSucceededAt);
    }

    [Fact]
    public void OpenCode_model_list_keeps_provider_model_lines_once()
    {
        var entries = OpenCodeModelCatalogRefreshService.ParseModels("Loading models\nanthropic/claude-sonnet\nopenai/gpt-5\r\nanthropic/claude-sonnet\n\n");

        Assert.Equal(["anthropic/claude-sonnet", "openai/gpt-5"], entries.Select(entry => entry.QualifiedModelId));
        Assert.Equal(("openai", "gpt-5"), (entries[1].ProviderId, entries[1].ModelId));
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
