/*
 * Serves the OmniRoute settings screen by pairing settings normalized by the health probe service
 * with health data from one of two places: the monitor grain's cached snapshot or the probe
 * service's status summary. Reconnect is a status summary forced to refresh, and the model refresh
 * runs a full probe but returns only its model catalog part. The connection test skips the probe:
 * it merges the request with the stored settings, resolves address and key through the connection
 * resolver, and fetches the model list directly. The class keeps no state of its own between
 * calls.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// The OmniRoute settings screen: saved settings with the monitor's latest health, the status
/// summary, a reconnect (a forced check), a model refresh and a connection test of a given
/// endpoint and key.
/// </summary>
public sealed class OmniRouteSettingsService
{
    /// <summary>
    /// Every GetSettingsAsync call asks the grain with this one constant key, so all of them read
    /// the same cached snapshot.
    /// </summary>
    public const string HealthMonitorGrainKey = "omniroute";

    private readonly global::Orleans.IGrainFactory _grainFactory;
    private readonly OmniRouteHealthProbeService _healthProbe;
    private readonly OmniRouteConfigurationStore _configurationStore;
    private readonly OmniRouteConnectionResolver _connectionResolver;
    private readonly OmniRouteModelCatalogService _modelCatalogService;

    public OmniRouteSettingsService(
        global::Orleans.IGrainFactory grainFactory,
        OmniRouteHealthProbeService healthProbe,
        OmniRouteConfigurationStore configurationStore,
        OmniRouteConnectionResolver connectionResolver,
        OmniRouteModelCatalogService modelCatalogService)
    {
        _grainFactory = grainFactory;
        _healthProbe = healthProbe;
        _configurationStore = configurationStore;
        _connectionResolver = connectionResolver;
        _modelCatalogService = modelCatalogService;
    }

    /// <summary>
    /// The health part is the monitor grain's cached snapshot: reading it never waits for a probe.
    /// </summary>
    public async Task<OmniRouteSettingsResponseDto> GetSettingsAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _healthProbe.ReadNormalizedSettingsAsync(cancellationToken);
        var health = await _grainFactory.GetGrain<IOmniRouteHealthMonitorGrain>(HealthMonitorGrainKey).GetLatestSnapshotAsync();
        return _healthProbe.BuildResponse(settings, health);
    }

    /// <summary>
    /// Unlike GetSettingsAsync, the health here comes from the probe service rather than the grain,
    /// and forceRefresh is passed on to it.
    /// </summary>
    public async Task<OmniRouteSettingsResponseDto> GetStatusSummaryAsync(bool forceRefresh, CancellationToken cancellationToken = default)
    {
        var settings = await _healthProbe.ReadNormalizedSettingsAsync(cancellationToken);
        var health = await _healthProbe.GetStatusSummaryAsync(forceRefresh, cancellationToken);
        return _healthProbe.BuildResponse(settings, health);
    }

    public Task<OmniRouteSettingsResponseDto> ReconnectAsync(CancellationToken cancellationToken = default)
    {
        return GetStatusSummaryAsync(forceRefresh: true, cancellationToken);
    }

    public async Task<OmniRouteModelCatalogStatusDto> RefreshModelCatalogAsync(CancellationToken cancellationToken = default)
    {
        // The probe's other results are dropped; only the model catalog status is returned.
        return (await _healthProbe.ProbeAsync(cancellationToken)).ModelCatalog;
    }

    /// <summary>
    /// A blank endpoint tests the saved one; a blank key uses the saved key unless IgnoreSavedApiKey
    /// is set. An endpoint that is no absolute http(s) address is rejected.
    /// </summary>
    public async Task<OmniRouteConnectionTestResultDto> TestConnectionAsync(
        TestOmniRouteConnectionDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        var saved = await _configurationStore.GetAsync(cancellationToken);
        // A blank endpoint falls back to the saved one. The key is taken from the input first,
        // then it is empty if IgnoreSavedApiKey is set, otherwise it is the saved key. For
        // example, a blank key with IgnoreSavedApiKey set gives an empty string, which
        // ResolveApiKey turns into null, so the test runs without a key.
        var requested = new OmniRouteSettingsSnapshot
        {
            ApiEndpoint = string.IsNullOrWhiteSpace(input.ApiEndpoint) ? saved.ApiEndpoint : input.ApiEndpoint,
            ApiKey = !string.IsNullOrWhiteSpace(input.ApiKey) ? input.ApiKey : input.IgnoreSavedApiKey ? string.Empty : saved.ApiKey
        };
        var baseUrl = _connectionResolver.ResolveBaseUrl(requested);
        if (string.IsNullOrEmpty(baseUrl))
        {
            throw new UserFriendlyException("The OmniRoute API endpoint must be an absolute http or https address.");
        }

        var apiKey = _connectionResolver.ResolveApiKey(requested);
        var fetchResult = await _modelCatalogService.FetchModelsAsync(baseUrl, apiKey, cancellationToken);
        // Authenticated is true only when the fetch succeeded with a non-blank key. On failure,
        // ModelCount is null and the message is the error text, or empty when there is none.
        return new OmniRouteConnectionTestResultDto
        {
            Success = fetchResult.Success,
            Status = fetchResult.Status,
            Message = fetchResult.Success ? $"OmniRoute lists {fetchResult.Entries.Count} models." : fetchResult.Error ?? string.Empty,
            LatencyMs = fetchResult.DurationMs,
            ModelCount = fetchResult.Success ? fetchResult.Entries.Count : null,
            HttpStatusCode = fetchResult.HttpStatusCode,
            TestedEndpoint = fetchResult.ModelsEndpoint,
            Authenticated = fetchResult.Success && apiKey is not null
        };
    }
}
