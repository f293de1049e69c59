/*
 * Works out the health of the OmniRoute integration from three sources: stored settings, plus the
 * runtime and model-catalog snapshots held on the system configuration grain.
 * GetStatusSummaryAsync reads and normalizes all three, then lets
 * RefreshStatusSummarySnapshotsAsync decide separately whether each snapshot is due. When either
 * is due, a single model fetch feeds both the runtime update and the catalog update.
 * BuildHealthSnapshot and DeriveHealthStatus then turn the result into the DTO, and BuildResponse
 * pairs that DTO with the settings for the settings API. The service keeps no mutable state of its
 * own; freshness comes only from the attempt timestamps stored in the snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

public sealed class OmniRouteHealthProbeService : IOmniRouteHealthProbe
{
    /// <summary>
    /// Bounds for the automatic refresh interval, applied in GetStatusSummaryRefreshInterval.
    /// </summary>
    private static readonly TimeSpan StatusSummaryRefreshFloor = TimeSpan.FromSeconds(15);
    private static readonly TimeSpan StatusSummaryRefreshCeiling = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Injected collaborators, assigned once in the constructor and only read afterwards.
    /// </summary>
    private readonly global::Orleans.IGrainFactory _grainFactory;
    private readonly IHeroAgentCliPresetProvider _heroAgentCliPresetProvider;
    private readonly OmniRouteConfigurationStore _configurationStore;
    private readonly OmniRouteRuntimeManager _runtimeManager;
    private readonly OmniRouteModelCatalogService _modelCatalogService;
    private readonly OmniRouteConnectionResolver _connectionResolver;

    public OmniRouteHealthProbeService(
        global::Orleans.IGrainFactory grainFactory,
        IHeroAgentCliPresetProvider heroAgentCliPresetProvider,
        OmniRouteConfigurationStore configurationStore,
        OmniRouteRuntimeManager runtimeManager,
        OmniRouteModelCatalogService modelCatalogService,
        OmniRouteConnectionResolver connectionResolver)
    {
        _grainFactory = grainFactory;
        _heroAgentCliPresetProvider = heroAgentCliPresetProvider;
        _configurationStore = configurationStore;
        _runtimeManager = runtimeManager;
        _modelCatalogService = modelCatalogService;
        _connectionResolver = connectionResolver;
    }

    /// <summary>
    /// Returns the same normalized settings that the status path uses, without touching the grain
    /// snapshots.
    /// </summary>
    public async Task<OmniRouteSettingsSnapshot> ReadNormalizedSettingsAsync(CancellationToken cancellationToken)
    {
        var settingsSnapshot = await _configurationStore.GetAsync(cancellationToken);
        var agentCliIds = await GetAgentCliIdsAsync(cancellationToken);
        return NormalizeSettingsSnapshot(settingsSnapshot, agentCliIds);
    }

    /// <summary>
    /// A probe always forces a refresh, so for an enabled integration it skips the time-based
    /// throttling in the ShouldRefresh checks.
    /// </summary>
    public Task<OmniRouteHealthSnapshotDto> ProbeAsync(CancellationToken cancellationToken = default)
    {
        return GetStatusSummaryAsync(forceRefresh: true, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Without forceRefresh, a snapshot is refetched only when its last attempt is older than the
    /// refresh interval, so repeated calls within that window return stored data.
    /// </summary>
    public async Task<OmniRouteHealthSnapshotDto> GetStatusSummaryAsync(bool forceRefresh = false, CancellationToken cancellationToken = default)
    {
        var (settings, runtimeSnapshot, modelCatalogSnapshot) = await ReadNormalizedSnapshotsAsync(cancellationToken);
        var (refreshedRuntimeSnapshot, refreshedModelCatalogSnapshot) = await RefreshStatusSummarySnapshotsAsync(
            settings,
            runtimeSnapshot,
            modelCatalogSnapshot,
            forceRefresh,
            cancellationToken);

        return BuildHealthSnapshot(settings, refreshedRuntimeSnapshot, refreshedModelCatalogSnapshot);
    }

    /// <summary>
    /// Placeholder shown before the first check finishes: an enabled integration shows Degraded with
    /// runtime "starting" and a stale catalog, matching what DeriveHealthStatus reports for
    /// "starting".
    /// </summary>
    public OmniRouteHealthSnapshotDto CreatePendingSnapshot(OmniRouteSettingsSnapshot settings)
    {
        var snapshot = new OmniRouteHealthSnapshotDto
        {
            Status = settings.Enabled ? HealthStatus.Degraded : HealthStatus.Idle,
            LastCheckTime = DateTime.UtcNow,
            Runtime = settings.Enabled
                ? new OmniRouteRuntimeStatusDto { Status = "starting" }
                : CreateDisabledRuntimeDto(),
            ModelCatalog = settings.Enabled
                ? new OmniRouteModelCatalogStatusDto { IsStale = true }
                : new OmniRouteModelCatalogStatusDto()
        };

        // BuildHealthSnapshot sets the same mode label, so the placeholder and real snapshots look
        // alike to consumers.
        snapshot.ValidationMode = "backend-snapshot";
        return snapshot;
    }

    public OmniRouteSettingsResponseDto BuildResponse(OmniRouteSettingsSnapshot settingsSnapshot, OmniRouteHealthSnapshotDto healthSnapshot)
    {
        // Null inputs fall back to empty objects, so the response is always fully populated.
        settingsSnapshot ??= new OmniRouteSettingsSnapshot();
        healthSnapshot ??= new OmniRouteHealthSnapshotDto();

        return new OmniRouteSettingsResponseDto
        {
            Settings = new OmniRouteSettingsDto
            {
                Enabled = settingsSnapshot.Enabled,
                EnabledManagedStartup = settingsSnapshot.EnabledManagedStartup,
                ApiEndpoint = settingsSnapshot.ApiEndpoint,
                HasApiKey = _connectionResolver.HasUsableApiKey(settingsSnapshot),
                ManagedPort = settingsSnapshot.ManagedPort,
                UseModelCatalogByAgentCliId = new Dictionary<string, bool>(settingsSnapshot.UseModelCatalogByAgentCliId ?? new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase),
                UpdatedAtUtc = settingsSnapshot.UpdatedAtUtc
            },
            Runtime = healthSnapshot.Runtime ?? new OmniRouteRuntimeStatusDto(),
            ModelCatalog = healthSnapshot.ModelCatalog ?? new OmniRouteModelCatalogStatusDto()
        };
    }

    /// <summary>
    /// Whatever is stored, the result always has EnabledManagedStartup false and ManagedPort null.
    /// The endpoint and the per-agent catalog toggles are normalized against the current agent CLI
    /// ids, and the API key passes through unchanged.
    /// </summary>
    internal OmniRouteSettingsSnapshot NormalizeSettingsSnapshot(
        OmniRouteSettingsSnapshot snapshot,
        IReadOnlyCollection<string> agentCliIds)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(agentCliIds);
        return new OmniRouteSettingsSnapshot
        {
            Enabled = snapshot.Enabled,
            EnabledManagedStartup = false,
            ApiEndpoint = OmniRouteConfigurationRules.NormalizeApiEndpoint(snapshot.ApiEndpoint),
            UseModelCatalogByAgentCliId = OmniRouteConfigurationRules.NormalizeBranchToggleMap(
                snapshot.UseModelCatalogByAgentCliId,
                agentCliIds),
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            ManagedPort = null,
            ApiKey = snapshot.ApiKey
        };
    }

    /// <summary>
    /// Reads sequentially: the configuration store, the grain's runtime snapshot, the grain's
    /// catalog snapshot, then the agent CLI ids. The runtime and catalog snapshots are returned
    /// raw; only the settings are normalized.
    /// </summary>
    private async Task<(OmniRouteSettingsSnapshot Settings, OmniRouteRuntimeStatusSnapshot RuntimeSnapshot, OmniRouteModelCatalogSnapshot ModelCatalogSnapshot)> ReadNormalizedSnapshotsAsync(CancellationToken cancellationToken)
    {
        var systemConfigGrain = _grainFactory.GetSystemConfigurationGrain();
        var settingsSnapshot = await _configurationStore.GetAsync(cancellationToken);
        var runtimeSnapshot = await systemConfigGrain.GetOmniRouteRuntimeStatusAsync();
        var modelCatalogSnapshot = await systemConfigGrain.GetOmniRouteModelCatalogAsync();
        var agentCliIds = await GetAgentCliIdsAsync(cancellationToken);
        var normalizedSettingsSnapshot = NormalizeSettingsSnapshot(settingsSnapshot, agentCliIds);
        return (normalizedSettingsSnapshot, runtimeSnapshot, modelCatalogSnapshot);
    }

    /// <summary>
    /// A disabled integration returns both snapshots untouched, even under forceRefresh, because
    /// this check runs before the ShouldRefresh helpers.
    /// </summary>
    private async Task<(OmniRouteRuntimeStatusSnapshot RuntimeSnapshot, OmniRouteModelCatalogSnapshot ModelCatalogSnapshot)> RefreshStatusSummarySnapshotsAsync(
        OmniRouteSettingsSnapshot settingsSnapshot,
        OmniRouteRuntimeStatusSnapshot runtimeSnapshot,
        OmniRouteModelCatalogSnapshot modelCatalogSnapshot,
        bool forceRefresh,
        CancellationToken cancellationToken)
    {
        if (!settingsSnapshot.Enabled)
        {
            return (runtimeSnapshot, modelCatalogSnapshot);
        }

        var shouldRefreshRuntimeSnapshot = ShouldRefreshRuntimeSnapshot(settingsSnapshot, runtimeSnapshot, forceRefresh);
        var shouldRefreshModelCatalogSnapshot = ShouldRefreshModelCatalogSnapshot(settingsSnapshot, modelCatalogSnapshot, forceRefresh);
        if (!shouldRefreshRuntimeSnapshot && !shouldRefreshModelCatalogSnapshot)
        {
            return (runtimeSnapshot, modelCatalogSnapshot);
        }

        // A blank base URL means nothing can be fetched, so a due runtime refresh marks the
        // runtime disabled instead of contacting the server.
        var baseUrl = ResolveBaseUrl(settingsSnapshot);
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            if (shouldRefreshRuntimeSnapshot)
            {
                runtimeSnapshot = await _runtimeManager.MarkDisabledAsync(cancellationToken);
            }

            // A forced refresh with no usable base URL clears the shared catalog only when some
            // agent CLI has the catalog toggle on; with every toggle off, the last catalog is kept.
            if (forceRefresh && (settingsSnapshot.UseModelCatalogByAgentCliId?.Values.Any(value => value) ?? false))
            {
                modelCatalogSnapshot = await _modelCatalogService.ClearAsync(cancellationToken);
            }

            return (runtimeSnapshot, modelCatalogSnapshot);
        }

        // One fetch serves both refreshes, so a catalog-only refresh still calls the server once
        // and a runtime-only refresh still downloads the model list.
        var fetchResult = await _modelCatalogService.FetchModelsAsync(
            baseUrl,
            _connectionResolver.ResolveApiKey(settingsSnapshot),
            cancellationToken);

        // The runtime is updated from the fetch result only when it was due, even though the fetch
        // has already happened.
        if (shouldRefreshRuntimeSnapshot)
        {
            runtimeSnapshot = await _runtimeManager.RefreshUnmanagedStateFromModelsAsync(
                settingsSnapshot,
                runtimeSnapshot,
                fetchResult,
                cancellationToken);
        }

        // The new catalog is written to the grain before it is returned, so later reads see it.
        if (shouldRefreshModelCatalogSnapshot)
        {
            modelCatalogSnapshot = await PersistSharedCatalogFetchAsync(
                modelCatalogSnapshot,
                fetchResult,
                cancellationToken);
        }

        return (runtimeSnapshot, modelCatalogSnapshot);
    }

    /// <summary>
    /// forceRefresh returns true before the Enabled check. For disabled settings that true never
    /// takes effect, because the caller has already returned.
    /// </summary>
    private bool ShouldRefreshRuntimeSnapshot(
        OmniRouteSettingsSnapshot settingsSnapshot,
        OmniRouteRuntimeStatusSnapshot runtimeSnapshot,
        bool forceRefresh)
    {
        if (forceRefresh)
        {
            return true;
        }

        if (!settingsSnapshot.Enabled)
        {
            return false;
        }

        // Counts as having a signal if a base URL was recorded or any attempt or healthy time
        // exists. With no configured endpoint and no signal, refreshing is skipped.
        var hasSnapshotSignal = !string.IsNullOrWhiteSpace(runtimeSnapshot.BaseUrl)
            || runtimeSnapshot.LastAttemptedAtUtc.HasValue
            || runtimeSnapshot.LastHealthyAtUtc.HasValue;
        if (string.IsNullOrWhiteSpace(settingsSnapshot.ApiEndpoint) && !hasSnapshotSignal)
        {
            return false;
        }

        // A runtime that was never attempted is refreshed at once, without waiting for the
        // interval.
        if (!runtimeSnapshot.LastAttemptedAtUtc.HasValue)
        {
            return true;
        }

        return DateTimeOffset.UtcNow - runtimeSnapshot.LastAttemptedAtUtc.Value >= GetStatusSummaryRefreshInterval();
    }

    /// <summary>
    /// The catalog is refreshed only if at least one agent CLI has its toggle on. With every toggle
    /// off, even forceRefresh returns false here.
    /// </summary>
    private bool ShouldRefreshModelCatalogSnapshot(
        OmniRouteSettingsSnapshot settingsSnapshot,
        OmniRouteModelCatalogSnapshot modelCatalogSnapshot,
        bool forceRefresh)
    {
        if (!settingsSnapshot.Enabled)
        {
            return false;
        }

        if (settingsSnapshot.UseModelCatalogByAgentCliId is null
            || !settingsSnapshot.UseModelCatalogByAgentCliId.Values.Any(value => value))
        {
            return false;
        }

        if (forceRefresh)
        {
            return true;
        }

        // If no attempt time is recorded, the catalog is always due. Otherwise it is due once the
        // interval has passed: with a 15 second interval, an attempt 10 seconds ago returns false
        // and one 20 seconds ago returns true.
        if (modelCatalogSnapshot.LastAttemptedAtUtc.HasValue)
        {
            var elapsed = DateTimeOffset.UtcNow - modelCatalogSnapshot.LastAttemptedAtUtc.Value;
            if (elapsed < GetStatusSummaryRefreshInterval())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Clamps 15 between the floor and the ceiling: Max(15, 15) = 15, then Min(15, 60) = 15, so the
    /// interval is 15 seconds.
    /// </summary>
    private TimeSpan GetStatusSummaryRefreshInterval()
    {
        var configuredSeconds = (long)Math.Min(
            Math.Max(15, (int)StatusSummaryRefreshFloor.TotalSeconds),
            (int)StatusSummaryRefreshCeiling.TotalSeconds);
        return TimeSpan.FromSeconds(configuredSeconds);
    }

    private async Task<OmniRouteModelCatalogSnapshot> PersistSharedCatalogFetchAsync(
        OmniRouteModelCatalogSnapshot previous,
        OmniRouteModelsFetchResult fetchResult,
        CancellationToken cancellationToken)
    {
        // Merges the fetch result into the previous catalog rather than replacing it outright.
        var snapshot = OmniRouteModelCatalogService.ApplySharedFetchResult(previous, fetchResult);
        await _grainFactory.GetSystemConfigurationGrain().SetOmniRouteModelCatalogAsync(snapshot);
        return snapshot;
    }

    /// <summary>
    /// Delegates to the connection resolver, so the probe and the fetch use the same base URL rule.
    /// </summary>
    private string ResolveBaseUrl(OmniRouteSettingsSnapshot snapshot)
    {
        return _connectionResolver.ResolveBaseUrl(snapshot);
    }

    /// <summary>
    /// Drops blank ids, trims the rest and removes case-insensitive duplicates, keeping the first
    /// spelling: " codex", "CODEX" and "" become just "codex".
    /// </summary>
    private async Task<IReadOnlyCollection<string>> GetAgentCliIdsAsync(CancellationToken cancellationToken)
    {
        var snapshot = await _heroAgentCliPresetProvider.GetSnapshotAsync(cancellationToken);
        return snapshot.Items
            .Where(item => !string.IsNullOrWhiteSpace(item.Id))
            .Select(item => item.Id.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// A disabled integration gets the fixed disabled runtime and an empty catalog status, whatever
    /// the stored snapshots hold.
    /// </summary>
    private static OmniRouteHealthSnapshotDto BuildHealthSnapshot(
        OmniRouteSettingsSnapshot settingsSnapshot,
        OmniRouteRuntimeStatusSnapshot runtimeSnapshot,
        OmniRouteModelCatalogSnapshot modelCatalogSnapshot)
    {
        var runtime = settingsSnapshot.Enabled
            ? OmniRouteRuntimeManager.MapRuntime(runtimeSnapshot)
            : CreateDisabledRuntimeDto();
        var modelCatalog = settingsSnapshot.Enabled
            ? OmniRouteModelCatalogProjection.ToStatusDto(modelCatalogSnapshot)
            : new OmniRouteModelCatalogStatusDto();

        var snapshot = new OmniRouteHealthSnapshotDto
        {
            Status = DeriveHealthStatus(settingsSnapshot, runtime, modelCatalog),
            LastCheckTime = runtimeSnapshot.LastAttemptedAtUtc?.UtcDateTime
                ?? modelCatalogSnapshot.LastAttemptedAtUtc?.UtcDateTime
                ?? DateTime.UtcNow,
            Error = runtime.LastError ?? modelCatalog.LastError,
            Runtime = runtime,
            ModelCatalog = modelCatalog
        };

        snapshot.ValidationMode = "backend-snapshot";
        return snapshot;
    }

    /// <summary>
    /// The runtime status is trimmed and lowercased before comparison, so " Ready " counts as
    /// "ready".
    /// </summary>
    private static HealthStatus DeriveHealthStatus(
        OmniRouteSettingsSnapshot settingsSnapshot,
        OmniRouteRuntimeStatusDto runtime,
        OmniRouteModelCatalogStatusDto modelCatalog)
    {
        if (!settingsSnapshot.Enabled)
        {
            return HealthStatus.Idle;
        }

        var normalizedStatus = runtime.Status.Trim().ToLowerInvariant();
        if (normalizedStatus == "starting")
        {
            return HealthStatus.Degraded;
        }

        // "ready" or "unmanaged" is Healthy only with a fresh catalog. A stale catalog, or any
        // other runtime status, falls through to Idle rather than Degraded.
        if ((normalizedStatus == "ready" || normalizedStatus == "unmanaged") && !modelCatalog.IsStale)
        {
            return HealthStatus.Healthy;
        }

        return HealthStatus.Idle;
    }

    /// <summary>
    /// Used both for the pending placeholder and for built snapshots, so disabled output is
    /// identical on both paths.
    /// </summary>
    private static OmniRouteRuntimeStatusDto CreateDisabledRuntimeDto()
    {
        return new OmniRouteRuntimeStatusDto
        {
            Status = "disabled",
            OwnsRuntime = false,
            StatusMessage = "OmniRoute integration is disabled."
        };
    }
}
