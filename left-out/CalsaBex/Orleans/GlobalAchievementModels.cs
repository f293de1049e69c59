/*
 * Declares the Orleans contract for a string-keyed grain that holds global achievement state.
 * Callers send timeline, achievement, progress and token-consumption requests and get a snapshot
 * back. They then use the Steam sync calls to list candidates or entries and to report each sync
 * outcome. All request and result types are immutable records marked for Orleans code-generated
 * serialization, so they can cross the boundary between client and silo. A shared interface adds a
 * reset operation, and a separate call forces activation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Any grain that implements this can be reset through this interface alone, without knowing its
/// full contract.
/// </summary>
public interface IResettableGrain
{
    Task ResetStateAsync();
}

/// <summary>
/// The key is a string, so each distinct key string addresses its own grain instance and its own
/// state.
/// </summary>
public interface IGlobalAchievementGrain : IGrainWithStringKey, IResettableGrain
{
    Task<GlobalAchievementSnapshot> GetSnapshotAsync();

    Task<GlobalAchievementSnapshot> ApplyTimelineEventAsync(GlobalAchievementTimelineEventRequest request);

    Task<GlobalAchievementSnapshot> ApplyAchievementEventAsync(AchievementEventRequest request);

    Task<GlobalAchievementSnapshot> ApplyProgressAsync(GlobalAchievementProgressRequest request);

    Task<GlobalAchievementSnapshot> ApplyTokenConsumptionAsync(GlobalAchievementTokenConsumptionRequest request);

    /// <summary>
    /// The argument maps fingerprint strings to prepared stat strings. Each returned candidate
    /// carries a preparedApiStateFingerprint that may be null.
    /// </summary>
    Task<IReadOnlyList<GlobalAchievementSteamSyncCandidate>> GetSteamSyncCandidatesAsync(
        IReadOnlyDictionary<string, string> preparedStatsByFingerprint);

    Task<IReadOnlyList<GlobalAchievementSteamSyncEntry>> GetSteamSyncEntriesAsync();

    Task RecordSteamSyncResultAsync(GlobalAchievementSteamSyncResultRequest request);

    /// <summary>
    /// Completes with no result. As with any Orleans grain call, invoking it activates the grain if
    /// it is not already active.
    /// </summary>
    Task EnsureActivatedAsync();
}

/// <summary>
/// Each Id number names a field in the serialized form, and Alias names the type. Neither may be
/// changed or reused once data has been sent or stored, while the properties themselves can be
/// renamed.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.GlobalAchievementModels.TimelineEventRequest")]
public sealed record GlobalAchievementTimelineEventRequest(
    [property: Id(0)] Guid timelineEventId,
    [property: Id(1)] Guid actorUserId,
    [property: Id(2)] DateTime occurredUtc,
    [property: Id(3)] int tokenUsed,
    [property: Id(4)] string sourceKey,
    [property: Id(5)] string? aggregationKey,
    [property: Id(6)] string actorMode,
    [property: Id(7)] string? notes);

[GenerateSerializer]
[Alias("CalsaBex.Orleans.GlobalAchievementModels.AchievementEventRequest")]
public sealed record AchievementEventRequest(
    [property: Id(0)] Guid achievementEventId,
    [property: Id(1)] Guid actorUserId,
    [property: Id(2)] DateTime occurredUtc,
    [property: Id(3)] string code,
    [property: Id(4)] string displayName,
    [property: Id(5)] int tokenDelta,
    [property: Id(6)] int experienceDelta,
    [property: Id(7)] string? badgeImageUrl,
    [property: Id(8)] string sourceKey,
    [property: Id(9)] string? aggregationKey,
    [property: Id(10)] string actorMode);

/// <summary>
/// Progress is keyed by a string definitionId rather than by a Guid event id like the other
/// requests.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.GlobalAchievementModels.ProgressRequest")]
public sealed record GlobalAchievementProgressRequest(
    [property: Id(0)] string definitionId,
    [property: Id(1)] double percentComplete,
    [property: Id(2)] string? barrierText,
    [property: Id(3)] DateTime occurredUtc,
    [property: Id(4)] Guid actorUserId,
    [property: Id(5)] string actorMode,
    [property: Id(6)] string sourceKey,
    [property: Id(7)] string? aggregationKey);

/// <summary>
/// Unlike the timeline, achievement and progress requests, sourceKey is nullable here.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.GlobalAchievementModels.TokenConsumptionRequest")]
public sealed record GlobalAchievementTokenConsumptionRequest(
    [property: Id(0)] Guid consumptionId,
    [property: Id(1)] Guid actorUserId,
    [property: Id(2)] DateTime occurredUtc,
    [property: Id(3)] int tokenAmount,
    [property: Id(4)] string actorMode,
    [property: Id(5)] string? sourceKey,
    [property: Id(6)] string? aggregationKey,
    [property: Id(7)] string? notes);

/// <summary>
/// The sync details and failure details are nullable, so one record type can report both successful
/// and failed checks, with success telling them apart.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.GlobalAchievementModels.SteamSyncResultRequest")]
public sealed record GlobalAchievementSteamSyncResultRequest(
    [property: Id(0)] Guid achievementId,
    [property: Id(1)] DateTime checkedUtc,
    [property: Id(2)] bool success,
    [property: Id(3)] DateTime? syncedUtc,
    [property: Id(4)] Guid? lastSyncEventId,
    [property: Id(5)] bool exists,
    [property: Id(6)] string? apiStateFingerprint,
    [property: Id(7)] string? achievedState,
    [property: Id(8)] string? displayStatePayloadJson,
    [property: Id(9)] string? displayStateContractVersion,
    [property: Id(10)] string? failureKind,
    [property: Id(11)] string? failureMessage,
    [property: Id(12)] string? deferredReasonKey);

/// <summary>
/// Shares its first ten fields with the candidate record and adds the stored sync state and times.
/// unlockTimeUtc is a string here, while the other timestamps are DateTime values.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.GlobalAchievementModels.SteamSyncEntry")]
public sealed record GlobalAchievementSteamSyncEntry(
    [property: Id(0)] string fingerprint,
    [property: Id(1)] string steamAppId,
    [property: Id(2)] string steamUserEntityId,
    [property: Id(3)] string personaName,
    [property: Id(4)] string code,
    [property: Id(5)] string displayName,
    [property: Id(6)] string unlockTimeUtc,
    [property: Id(7)] Guid achievementId,
    [property: Id(8)] Guid officialDefinitionCatalogVersionId,
    [property: Id(9)] string definitionId,
    [property: Id(10)] bool exists,
    [property: Id(11)] string? apiStateFingerprint,
    [property: Id(12)] string? achievedState,
    [property: Id(13)] string? displayStatePayloadJson,
    [property: Id(14)] string? displayStateContractVersion,
    [property: Id(15)] DateTime lastSyncCheckedUtc,
    [property: Id(16)] DateTime? lastSyncedUtc,
    [property: Id(17)] Guid? lastSyncEventId,
    [property: Id(18)] DateTime syncAppliedUtc);

/// <summary>
/// Has the same identifying fields as an entry but none of its stored sync state.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.GlobalAchievementModels.SteamSyncCandidate")]
public sealed record GlobalAchievementSteamSyncCandidate(
    [property: Id(0)] string fingerprint,
    [property: Id(1)] string steamAppId,
    [property: Id(2)] string steamUserEntityId,
    [property: Id(3)] string personaName,
    [property: Id(4)] string code,
    [property: Id(5)] string displayName,
    [property: Id(6)] string unlockTimeUtc,
    [property: Id(7)] Guid achievementId,
    [property: Id(8)] Guid officialDefinitionCatalogVersionId,
    [property: Id(9)] string definitionId,
    [property: Id(10)] string? preparedApiStateFingerprint);
