/*
 * Declares an Orleans grain, addressed by a string key, that holds global achievement state; every
 * update call takes one request object and returns the resulting snapshot, alongside calls for
 * Steam synchronization.
 */
using Orleans;

namespace CalsaBex.Orleans;

public interface IGlobalAchievementGrain : IGrainWithStringKey
{
    Task<GlobalAchievementSnapshot> GetSnapshotAsync(string? actor);

    Task<GlobalAchievementSnapshot> ApplyProgressAsync(GlobalAchievementProgressRequest request);

    Task<GlobalAchievementSnapshot> ApplyTokenConsumptionAsync(GlobalAchievementTokenConsumptionRequest request);

    Task<GlobalAchievementSnapshot> ApplyTimelineEventAsync(GlobalAchievementTimelineEventRequest request);

    Task<GlobalAchievementSnapshot> ApplyAchievementEventAsync(AchievementEventRequest request);

    Task<GlobalAchievementSnapshot> UpdateAchievementPointAsync(GlobalAchievementPointUpdateRequest request);

    Task<IReadOnlyList<GlobalAchievementSteamSyncCandidate>> GetSteamSyncCandidatesAsync(IReadOnlyDictionary<string, string> definitionIdBySteamApiName);

    /// <summary>
    /// Unlike the other writes, this returns no snapshot, so a caller needing current state must
    /// call GetSnapshotAsync afterwards.
    /// </summary>
    Task RecordSteamSyncResultAsync(GlobalAchievementSteamSyncResultRequest request);

    Task<GlobalAchievementSnapshot> SetSteamRecordingAsync(GlobalAchievementSteamRecordingRequest request);
}
