/*
 * Tests the OmniRoute settings service, health probe, model catalog and health monitor grain,
 * wired by hand against an in-process gateway. xUnit builds a new instance per test, so the
 * constructor gives each test fresh fakes and a temp folder holding the settings YAML, which
 * Dispose deletes. Gateway counts its requests and answers with a model list or an error,
 * MemoryState keeps grain state in memory so tests can read the persisted catalog, and Fake<T>
 * answers interface calls by method name. The fake grain factory hands out the monitor grain for
 * its key and the system configuration grain for any other key.
 */
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.Orleans;
using CalsaBex.Orleans.Grains;
using CalsaBex.SignalR;
using Microsoft.Extensions.Logging.Abstractions;
using Orleans;
using Orleans.Runtime;
using Volo.Abp;
using Xunit;

namespace CalsaBex.Tests;

public sealed class OmniRouteTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("omniroute-tests").FullName;
    /// <summary>
    /// Only the bearer key sk-test is accepted; one model id has a provider prefix and one does
    /// not, so both owner rules are covered.
    /// </summary>
    private readonly Gateway _gateway = new() { ApiKey = "sk-test", Models = ["openai/gpt-4o", "local-echo"] };
    private readonly MemoryState<SystemConfigurationState> _state = new(new SystemConfigurationState());
    /// <summary>
    /// Collects every status summary the monitor pushes to clients.
    /// </summary>
    private readonly List<OmniRouteSettingsResponseDto> _pushed = [];
    private readonly OmniRouteHealthProbeService _probe;
    private readonly OmniRouteSettingsService _settings;
    private readonly OmniRouteHealthMonitorGrain _monitor;

    public OmniRouteTests()
    {
        // Only the frontend config folder path is needed; any other member of these fakes throws
        // NotSupportedException.
        var vaults = Fake<ISystemManagedVaultService>.Create(("GetFrontendConfigDirectoryPhysicalPath", _ => Path.Combine(_root, "frontend-config")));
        // The second preset id is padded with spaces; the summary test expects it trimmed to
        // codex.
        var presets = Fake<IHeroAgentCliPresetProvider>.Create(("GetSnapshotAsync", _ => Task.FromResult(new HeroAgentCliPresetSnapshot("presets.yaml",
            [new HeroAgentCliSettingConfiguration { Id = "claude-code" }, new HeroAgentCliSettingConfiguration { Id = " codex " }]))));
        var messages = Fake<IMessageService>.Create(("SendOmniRouteStatusSummaryUpdatedAsync", args => { _pushed.Add((OmniRouteSettingsResponseDto)args[0]!); return Task.CompletedTask; }));
        // The in-memory state is handed to the grain so that catalog writes are visible through
        // _state.
        var systemConfiguration = new SystemConfigurationGrain(NullLogger<SystemConfigurationGrain>.Instance, null!, null!, null!, _state);
        // The real GetGrain handler is installed below, once the monitor exists, because the
        // monitor needs the probe and the probe needs this factory.
        var grains = Fake<IGrainFactory>.Create(("GetGrain", _ => null));
        var store = new OmniRouteConfigurationStore(vaults);
        var resolver = new OmniRouteConnectionResolver();
        var catalog = new OmniRouteModelCatalogService(new HttpClients(_gateway), grains);
        _probe = new OmniRouteHealthProbeService(grains, presets, store, new OmniRouteRuntimeManager(grains), catalog, resolver);
        _monitor = new OmniRouteHealthMonitorGrain(_probe, messages, NullLogger<OmniRouteHealthMonitorGrain>.Instance);
        ((Fake<IGrainFactory>)(object)grains).Handlers["GetGrain"] = args => args.Length > 0 && args[0] is string key && key == OmniRouteSettingsService.HealthMonitorGrainKey
            ? _monitor
            : systemConfiguration;
        _settings = new OmniRouteSettingsService(grains, _probe, store, resolver, catalog);
        // The saved endpoint ends in /v1/, and the toggles use an upper-case CLI id and one not
        // among the presets; the summary test expects claude-code true, codex false and the
        // unknown id dropped.
        SaveSettings("enabled: true\napiEndpoint: http://127.0.0.1:5095/v1/\napiKey: sk-test\nuseModelCatalogByAgentCliId:\n  CLAUDE-CODE: true\n  retired-cli: true\n");
    }

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task Status_summary_probes_the_saved_gateway_once_and_shares_its_model_list()
    {
        var summary = await _settings.GetStatusSummaryAsync(forceRefresh: false);

        // One gateway request serves both the runtime check and the model catalog.
        Assert.Equal(1, _gateway.Requests);
        Assert.True(summary.Settings.HasApiKey);
        Assert.Equal(new Dictionary<string, bool> { ["claude-code"] = true, ["codex"] = false }, summary.Settings.UseModelCatalogByAgentCliId);
        // The base URL drops the /v1 suffix of the saved endpoint.
        Assert.Equal(("unmanaged", "http://127.0.0.1:5095"), (summary.Runtime.Status, summary.Runtime.BaseUrl));
        // Provider ids come from owned_by: openai/gpt-4o gives openai, and local-echo, having no
        // slash, gives owner.
        Assert.Equal(["openai|gpt-4o|openai/gpt-4o", "owner|local-echo|local-echo"],
            summary.ModelCatalog.Entries.Select(entry => $"{entry.ProviderId}|{entry.ModelId}|{entry.QualifiedModelId}"));
        Assert.Equal("http://127.0.0.1:5095/v1", summary.ModelCatalog.ApiEndpoint);
        Assert.Equal(2, _state.State.OmniRouteModelCatalog.Entries.Count);
        Assert.Equal(HealthStatus.Healthy, (await _probe.GetStatusSummaryAsync()).Status);
    }

    [Fact]
    public async Task Connection_test_uses_the_saved_key_unless_told_not_to_and_rejects_a_non_http_endpoint()
    {
        // An empty request falls back to the saved endpoint and key.
        var saved = await _settings.TestConnectionAsync(new TestOmniRouteConnectionDto());
        // Ignoring the saved key sends no Authorization header, so the gateway answers 401.
        var withoutKey = await _settings.TestConnectionAsync(new TestOmniRouteConnectionDto { ApiEndpoint = "http://127.0.0.1:5095", IgnoreSavedApiKey = true });

        Assert.Equal((true, "success", 2, true), (saved.Success, saved.Status, saved.ModelCount, saved.Authenticated));
        // The tested endpoint is the saved base with /v1/models appended.
        Assert.Equal("http://127.0.0.1:5095/v1/models", saved.TestedEndpoint);
        Assert.Equal((false, "unauthorized", 401, false), (withoutKey.Success, withoutKey.Status, withoutKey.HttpStatusCode, withoutKey.Authenticated));
        await Assert.ThrowsAsync<UserFriendlyException>(() => _settings.TestConnectionAsync(new TestOmniRouteConnectionDto { ApiEndpoint = "ftp://gateway" }));
    }

    [Fact]
    public async Task Settings_come_with_the_monitor_snapshot_which_a_probe_fills_and_pushes_to_clients()
    {
        var first = await _settings.GetSettingsAsync();
        // The monitor pushes in the background, so this polls up to 100 times at 20 ms, about two
        // seconds, for the first push.
        for (var attempt = 0; attempt < 100 && _pushed.Count == 0; attempt++)
        {
            await Task.Delay(20);
        }

        // The settings read can return before the probe finishes, so either status is accepted.
        Assert.Contains(first.Runtime.Status, new[] { "starting", "unmanaged" });
        Assert.Equal("unmanaged", _pushed[0].Runtime.Status);
        // Each read starts a probe when none runs, so the cached version is at least the first one.
        var cached = await _monitor.GetLatestSnapshotAsync();
        Assert.Equal(("bootstrap", HealthStatus.Healthy), (cached.ProbeReason, cached.Status));
        Assert.True(cached.SnapshotVersion >= 1);
    }

    [Fact]
    public async Task A_summary_inside_the_refresh_interval_reuses_the_stored_state_and_a_model_refresh_forces_a_fetch()
    {
        await _settings.GetStatusSummaryAsync(forceRefresh: false);
        // The second call falls inside the refresh interval and is served from stored state, so
        // the request count stays at 1.
        await _settings.GetStatusSummaryAsync(forceRefresh: false);
        Assert.Equal(1, _gateway.Requests);

        _gateway.Models = ["openai/gpt-5"];
        // A model refresh fetches even inside the interval and picks up the changed list.
        var refreshed = await _settings.RefreshModelCatalogAsync();

        Assert.Equal(2, _gateway.Requests);
        Assert.Equal("openai/gpt-5", Assert.Single(refreshed.Entries).QualifiedModelId);
    }

    [Fact]
    public async Task A_gateway_that_stops_answering_leaves_the_last_models_stale_and_the_runtime_unhealthy()
    {
        // A forced refresh first records a healthy time and a successful catalog refresh to
        // compare against.
        var healthy = await _settings.GetStatusSummaryAsync(forceRefresh: true);
        _gateway.Down = true;

        // Reconnect probes again; the gateway throws, and its exception message shows up as
        // LastError.
        var summary = await _settings.ReconnectAsync();
        var health = await _probe.GetStatusSummaryAsync();

        Assert.Equal(("unhealthy", "connection refused"), (summary.Runtime.Status, summary.Runtime.LastError));
        // The last healthy time and last successful refresh survive the failure, and the old
        // entries stay but are marked stale.
        Assert.Equal(healthy.Runtime.LastHealthyAtUtc, summary.Runtime.LastHealthyAtUtc);
        Assert.Equal((true, 2, "connection refused"), (summary.ModelCatalog.IsStale, summary.ModelCatalog.Entries.Count, summary.ModelCatalog.LastError));
        Assert.Equal(healthy.ModelCatalog.LastSuccessfulRefreshAtUtc, summary.ModelCatalog.LastSuccessfulRefreshAtUtc);
        Assert.NotEqual(HealthStatus.Healthy, health.Status);
    }

    [Fact]
    public async Task Without_a_catalog_toggle_only_the_runtime_is_checked_and_a_disabled_integration_is_not_contacted()
    {
        // Without a toggle map only the runtime is probed, with one request, and no catalog is
        // stored.
        SaveSettings("enabled: true\napiEndpoint: http://127.0.0.1:5095\napiKey: sk-test\n");
        var untoggled = await _settings.GetStatusSummaryAsync(forceRefresh: true);
        Assert.Equal(("unmanaged", 1), (untoggled.Runtime.Status, _gateway.Requests));
        Assert.Null(_state.State.OmniRouteModelCatalog);

        SaveSettings("enabled: false\napiEndpoint: http://127.0.0.1:5095\n");
        var health = await _probe.GetStatusSummaryAsync(forceRefresh: true);
        // With the integration disabled the probe reports Idle and makes no request, so the count
        // stays at 1.
        Assert.Equal((HealthStatus.Idle, "disabled", 1), (health.Status, health.Runtime.Status, _gateway.Requests));
    }

    [Fact]
    public async Task A_forced_refresh_after_the_endpoint_is_cleared_drops_the_catalog_that_an_agent_uses()
    {
        await _settings.GetStatusSummaryAsync(forceRefresh: true);
        Assert.Equal(2, _state.State.OmniRouteModelCatalog.Entries.Count);

        // An empty endpoint with a catalog toggle on; reconnect is expected to empty the stored
        // catalog rather than keep the old entries.
        SaveSettings("enabled: true\napiEndpoint: ''\napiKey: sk-test\nuseModelCatalogByAgentCliId:\n  claude-code: true\n");
        await _settings.ReconnectAsync();

        Assert.Empty(_state.State.OmniRouteModelCatalog.Entries);
    }

    private void SaveSettings(string yaml)
    {
        // Overwrites the settings file that the configuration store reads on the next call.
        Directory.CreateDirectory(Path.Combine(_root, "frontend-config"));
        File.WriteAllText(Path.Combine(_root, "frontend-config", OmniRouteConfigurationStore.SettingsFileName), yaml);
    }

    /// <summary>The OpenAI-compatible model list of an OmniRoute gateway, answered in process.</summary>
    private sealed class Gateway : HttpMessageHandler
    {
        public string? ApiKey { get; init; }
        public List<string> Models { get; set; } = [];
        public bool Down { get; set; }
        public int Requests { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Every call is counted, including failing and unauthorized ones.
            Requests++;
            if (Down)
            {
                throw new HttpRequestException("connection refused");
            }

            // A request with no Authorization header gives a null parameter, which never equals
            // the configured key.
            if (request.Headers.Authorization?.Parameter != ApiKey)
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Unauthorized));
            }

            // owned_by is the part before the first slash, or owner when the id has none.
            var body = JsonSerializer.Serialize(new { data = Models.Select(id => new { id, owned_by = id.Contains('/') ? id.Split('/')[0] : "owner" }) });
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
        }
    }

    private sealed class HttpClients(HttpMessageHandler handler) : IHttpClientFactory
    {
        /// <summary>
        /// disposeHandler false lets each client be disposed without disposing the shared Gateway
        /// and its counter.
        /// </summary>
        public HttpClient CreateClient(string name) => new(handler, disposeHandler: false);
    }

    /// <summary>
    /// Persistence calls do nothing; state lives only in this object, which tests read directly.
    /// </summary>
    private sealed class MemoryState<T>(T state) : IPersistentState<T>
    {
        public T State { get; set; } = state;
        public string? Etag => null;
        public bool RecordExists => true;
        public Task ClearStateAsync() => Task.CompletedTask;
        public Task WriteStateAsync() => Task.CompletedTask;
        public Task ReadStateAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// DispatchProxy-based fake: each interface call is routed to a handler chosen by method name.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public Dictionary<string, Func<object?[], object?>> Handlers { get; } = [];

        public static T Create(params (string Name, Func<object?[], object?> Handler)[] handlers)
        {
            // The returned T forwards every call to Invoke on the Fake<T> instance behind it.
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            foreach (var (name, handler) in handlers)
            {
                ((Fake<T>)(object)proxy).Handlers[name] = handler;
            }

            return proxy;
        }

        /// <summary>
        /// Lookup is by name only, so overloads share one handler; null args become an empty array,
        /// and a method with no handler throws NotSupportedException naming it.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            Handlers.TryGetValue(targetMethod!.Name, out var handler) ? handler(args ?? []) : throw new NotSupportedException(targetMethod.Name);
    }
}
