/*
 * Serves a DLC access-state snapshot per grain key and keeps the last one in the activation until
 * its CacheExpiresAtUtc has passed. On a miss, the key is canonicalized with DlcIdCanonicalizer,
 * the entry is loaded from IDlcEffectiveCatalogService and it is converted with a 15-second TTL.
 * RefreshAccessStateAsync drops the cache first, so the next lookup goes to the service.
 * ResolveSnapshot builds the same kind of snapshot from catalog data the caller supplies, without
 * any grain state.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Application;
using CalsaBex.Dlc;

namespace CalsaBex.Orleans;

/// <summary>
/// Resolves one raw DLC access-state snapshot per DLC id and caches it briefly in Orleans.
/// </summary>
internal sealed class DlcAccessStateGrain : global::Orleans.Grain, IDlcAccessStateGrain
{
    private readonly IDlcEffectiveCatalogService _effectiveCatalogService;
    private readonly ILogger<DlcAccessStateGrain> _logger;
    /// <summary>
    /// Optional key override; when it is absent or returns null, the Orleans primary key string is
    /// used instead.
    /// </summary>
    private readonly Func<string>? _grainKeyAccessor;
    /// <summary>
    /// Held only in memory for this activation, so a new activation starts with an empty cache.
    /// </summary>
    private DlcAccessStateSnapshot? _cachedSnapshot;

    public DlcAccessStateGrain(
        IDlcEffectiveCatalogService effectiveCatalogService,
        ILogger<DlcAccessStateGrain> logger,
        Func<string>? grainKeyAccessor = null)
    {
        _effectiveCatalogService = effectiveCatalogService;
        _logger = logger;
        _grainKeyAccessor = grainKeyAccessor;
    }

    public override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Activated {GrainType} for DLC key '{DlcKey}'.", "DlcAccessStateGrain", ResolveGrainKey());
        return base.OnActivateAsync(cancellationToken);
    }

    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public async Task<DlcAccessStateSnapshot> GetAccessStateAsync()
    {
        var now = DateTimeOffset.UtcNow;
        // The comparison is strict: a snapshot whose expiry equals now counts as stale and is
        // rebuilt.
        if (_cachedSnapshot is { } cachedSnapshot && cachedSnapshot.CacheExpiresAtUtc > now)
        {
            return cachedSnapshot;
        }

        // The canonical id, not the raw grain key, goes both to the service and into the snapshot.
        var requestedDlcId = DlcIdCanonicalizer.Normalize(ResolveGrainKey());
        var entry = await _effectiveCatalogService.GetDlcAsync(requestedDlcId);
        var snapshot = entry.ToAccessStateSnapshot(requestedDlcId, now, CacheTtl);
        // The new snapshot replaces the cache whatever its content, so calls within the TTL do not
        // reach the service again.
        _cachedSnapshot = snapshot;
        return snapshot;
    }

    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public async Task<DlcAccessStateSnapshot> RefreshAccessStateAsync()
    {
        // Clearing first makes GetAccessStateAsync skip its cache check and fetch a fresh entry.
        _cachedSnapshot = null;
        return await GetAccessStateAsync();
    }

    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    internal static DlcAccessStateSnapshot ResolveSnapshot(
        DlcCatalogSnapshot catalogSnapshot,
        string requestedDlcId,
        DlcProgramOptionSnapshot? programOption,
        DateTimeOffset now)
    {
        // Unlike GetAccessStateAsync, this neither caches nor canonicalizes requestedDlcId; the
        // caller provides the catalog, the option and the clock.
        return DlcEffectiveResolution
            .ResolveEntry(catalogSnapshot, requestedDlcId, programOption, now)
            .ToAccessStateSnapshot(requestedDlcId, now, CacheTtl);
    }

    private string ResolveGrainKey()
    {
        return _grainKeyAccessor?.Invoke() ?? this.GetPrimaryKeyString();
    }

    /// <summary>
    /// Both snapshot paths use this TTL.
    /// </summary>
    private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(15);
}
