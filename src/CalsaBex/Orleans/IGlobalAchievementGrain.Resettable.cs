/*
 * Declares the remote contract of a string-keyed global achievement ledger grain that can also be
 * reset through IResettableGrain. Event, progress and token-consumption inputs each go through
 * their own Apply method, which returns the updated GlobalAchievementSnapshot. Three further
 * methods list and record Steam synchronization state.
 */
namespace CalsaBex.Orleans;

/// <summary>
/// Primary-key grain interface for the global achievement ledger.
/// </summary>
[Alias("CalsaBex.Orleans.IGlobalAchievementGrain")]
public interface IGlobalAchievementGrain : IGrainWithStringKey, IResettableGrain
{
    [Alias("GetSnapshotAsync")]
    Task<GlobalAchievementSnapshot> GetSnapshotAsync();

    [Alias("ApplyTimelineEventAsync")]
    Task<GlobalAchievementSnapshot> ApplyTimelineEventAsync(GlobalAchievementTimelineEventRequest request);

    [Alias("ApplyAchievementEventAsync")]
    Task<GlobalAchievementSnapshot> ApplyAchievementEventAsync(AchievementEventRequest request);

    [Alias("ApplyProgressAsync")]
    Task<GlobalAchievementSnapshot> ApplyProgressAsync(GlobalAchievementProgressRequest request);

    [Alias("ApplyTokenConsumptionAsync")]
    Task<GlobalAchievementSnapshot> ApplyTokenConsumptionAsync(GlobalAchievementTokenConsumptionRequest request);

    /// <summary>
    /// Takes a read-only string-to-string dictionary of Steam achievement ids and returns the
    /// candidates for syncing.
    /// </summary>
    [Alias("GetSteamSyncCandidatesAsync")]
    Task<IReadOnlyList<GlobalAchievementSteamSyncCandidate>> GetSteamSyncCandidatesAsync(
        IReadOnlyDictionary<string, string> steamAchievementIds);

    [Alias("GetSteamSyncEntriesAsync")]
    Task<IReadOnlyList<GlobalAchievementSteamSyncEntry>> GetSteamSyncEntriesAsync();

    /// <summary>
    /// Returns nothing, because the outcome of a sync attempt is passed in through the request.
    /// </summary>
    [Alias("RecordSteamSyncResultAsync")]
    Task RecordSteamSyncResultAsync(GlobalAchievementSteamSyncResultRequest request);

    /// <summary>
    /// Ensures the grain is activated.
    /// </summary>
    [Alias("EnsureActivatedAsync")]
    Task EnsureActivatedAsync();
}
