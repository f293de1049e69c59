using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

/// <summary>
/// Holds the latest OmniRoute health snapshot, refreshed by background probes, so a read does not
/// wait for a probe.
/// </summary>
[Alias("PCode.Orleans.IOmniRouteHealthMonitorGrain")]
public interface IOmniRouteHealthMonitorGrain : IGrainWithStringKey
{
    /// <summary>
    /// Returns the cached snapshot; a read may start a probe but never waits for it.
    /// </summary>
    [Alias("GetLatestSnapshotAsync")]
    [AlwaysInterleave]
    Task<CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto> GetLatestSnapshotAsync();

    /// <summary>
    /// Starts one probe now, or queues it behind the probe already running.
    /// </summary>
    [Alias("TriggerRefreshAsync")]
    Task TriggerRefreshAsync(string? reason = null);
}
