/*
 * Combines the host's DLC catalog with per-DLC program options into an effective view, either for
 * the whole catalog or for a single DLC. The service fetches a host snapshot and the program
 * options, then hands both to DlcEffectiveResolution along with a resolution time. The snapshot
 * and entry classes carry that result. Each entry keeps both the effective flags and the raw host
 * flags, so callers can see what the host reported and what the program options changed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Dlc;
using CalsaBex.Orleans;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application;

/// <summary>
/// Result of a full catalog resolution: the host snapshot and option map it was built from, the
/// resolved entries, and the time resolution began.
/// </summary>
public sealed class DlcEffectiveCatalogSnapshot
{
    public required DlcCatalogSnapshot HostSnapshot { get; init; }

    public required IReadOnlyDictionary<string, DlcProgramOptionSnapshot> ProgramOptionsByDlcId { get; init; }

    public required IReadOnlyList<DlcEffectiveCatalogEntry> Entries { get; init; }

    public required DateTimeOffset ResolvedAtUtc { get; init; }
}

/// <summary>
/// Effective state of one DLC. The unprefixed flags are the resolved values, the Host-prefixed
/// fields are what the host catalog reported, and the ProgramOption and DisableOverride fields
/// record whether and from where an option changed them.
/// </summary>
public sealed class DlcEffectiveCatalogEntry
{
    public required string DlcId { get; init; }

    /// <summary>
    /// May be null, presumably when no host entry matched the requested id.
    /// </summary>
    public string? MatchedDlcId { get; init; }

    public required string DisplayName { get; init; }

    public bool IsInstalled { get; init; }

    public bool IsEnabled { get; init; }

    public bool IsVerified { get; init; }

    public bool IsActive { get; init; }

    public required string Status { get; init; }

    public required string LifecycleState { get; init; }

    public string? FailureReason { get; init; }

    public bool HostIsInstalled { get; init; }

    public bool HostIsEnabled { get; init; }

    public bool HostIsVerified { get; init; }

    public bool HostIsActive { get; init; }

    public string? HostStatus { get; init; }

    public string? HostLifecycleState { get; init; }

    public string? HostFailureReason { get; init; }

    public bool ProgramOptionApplied { get; init; }

    public string? ProgramOptionSource { get; init; }

    public DateTimeOffset? ProgramOptionUpdatedAtUtc { get; init; }

    public bool DisableOverrideApplied { get; init; }

    public string? DisableOverrideSource { get; init; }

    public DateTimeOffset? DisableOverrideUpdatedAtUtc { get; init; }

    public DlcCatalogEntry? HostEntry { get; init; }

    public required IReadOnlyList<DlcCatalogEntry> MatchingHostEntries { get; init; }

    public required DlcProgramOptionSnapshot ProgramOption { get; init; }

    /// <summary>
    /// Projects the entry into an access-state record whose expiry is resolvedAtUtc plus cacheTtl,
    /// for example 12:00 with a 5-minute TTL expires at 12:05. The requested id is normalized again
    /// here. The disable-override fields map to Override*, while the ProgramOption* fields and the
    /// host entry lists are not carried over.
    /// </summary>
    public DlcAccessStateSnapshot ToAccessStateSnapshot(
        string requestedDlcId,
        DateTimeOffset resolvedAtUtc,
        TimeSpan cacheTtl)
    {
        return new DlcAccessStateSnapshot
        {
            RequestedDlcId = DlcIdCanonicalizer.Normalize(requestedDlcId),
            DlcId = DlcId,
            MatchedDlcId = MatchedDlcId,
            DisplayName = DisplayName,
            IsInstalled = IsInstalled,
            IsEnabled = IsEnabled,
            IsVerified = IsVerified,
            IsActive = IsActive,
            Status = Status,
            LifecycleState = LifecycleState,
            FailureReason = FailureReason,
            ResolvedAtUtc = resolvedAtUtc,
            CacheExpiresAtUtc = resolvedAtUtc.Add(cacheTtl),
            HostIsInstalled = HostIsInstalled,
            HostIsEnabled = HostIsEnabled,
            HostIsVerified = HostIsVerified,
            HostIsActive = HostIsActive,
            HostStatus = HostStatus,
            HostLifecycleState = HostLifecycleState,
            HostFailureReason = HostFailureReason,
            DisableOverrideApplied = DisableOverrideApplied,
            OverrideSource = DisableOverrideSource,
            OverrideUpdatedAtUtc = DisableOverrideUpdatedAtUtc
        };
    }
}

/// <summary>
/// Transient and stateless apart from its two readers, so every call fetches fresh data.
/// </summary>
internal sealed class DlcEffectiveCatalogService : IDlcEffectiveCatalogService, ITransientDependency
{
    private readonly IDlcCatalogService _dlcCatalogService;
    private readonly IDlcProgramOptionReader _programOptionReader;

    public DlcEffectiveCatalogService(
        IDlcCatalogService dlcCatalogService,
        IDlcProgramOptionReader programOptionReader)
    {
        _dlcCatalogService = dlcCatalogService;
        _programOptionReader = programOptionReader;
    }

    public async Task<DlcEffectiveCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Captured before the awaits, so the resolution time marks when the request began, not
        // when the data arrived.
        var resolvedAtUtc = DateTimeOffset.UtcNow;
        var hostSnapshot = await _dlcCatalogService.GetSnapshotAsync(cancellationToken);
        // Read after the host snapshot in a separate call, so the two reads are sequential, not
        // one combined read.
        var programOptionsByDlcId = await _programOptionReader.GetProgramOptionsAsync(cancellationToken);
        return DlcEffectiveResolution.ResolveCatalogSnapshot(hostSnapshot, programOptionsByDlcId, resolvedAtUtc);
    }

    /// <summary>
    /// Fetches the whole host snapshot but only the one program option for dlcId; matching the id
    /// against host entries is left to ResolveEntry.
    /// </summary>
    public async Task<DlcEffectiveCatalogEntry> GetDlcAsync(
        string dlcId,
        CancellationToken cancellationToken = default)
    {
        var resolvedAtUtc = DateTimeOffset.UtcNow;
        var hostSnapshot = await _dlcCatalogService.GetSnapshotAsync(cancellationToken);
        var programOption = await _programOptionReader.GetProgramOptionAsync(dlcId, cancellationToken);
        return DlcEffectiveResolution.ResolveEntry(hostSnapshot, dlcId, programOption, resolvedAtUtc);
    }
}
