using CalsaBex.DomainServices;

namespace CalsaBex.Orleans;

/// <summary>
/// Cached read model for realtime hero dashboard snapshots.
/// </summary>
[Alias("CalsaBex.Orleans.IHeroRealtimeDashboardGrain")]
public interface IHeroRealtimeDashboardGrain : IGrainWithStringKey
{
    /// <summary>
    /// Interleaved read, so a slow snapshot build does not block other callers; limit caps the size
    /// of the result.
    /// </summary>
    [AlwaysInterleave]
    [Alias("GetRealtimeDashboardSnapshotAsync")]
    Task<HeroRealtimeDashboardSnapshot> GetRealtimeDashboardSnapshotAsync(int limit);
}
