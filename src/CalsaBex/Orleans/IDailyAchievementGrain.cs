/*
 * Contract of a string-keyed grain tracking daily achievement progress. Each of the five update
 * methods takes a request or time value and returns a DailyAchievementSnapshot, so callers get
 * state back without a separate GetSnapshotAsync call. EnsureActivatedAsync returns no value.
 */
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Daily achievement progress grain.
/// </summary>
[Alias("PCode.Orleans.IDailyAchievementGrain")]
public interface IDailyAchievementGrain : IGrainWithStringKey, IResettableGrain
{
    [Alias("GetSnapshotAsync")]
    Task<DailyAchievementSnapshot> GetSnapshotAsync();

    [Alias("ReportPresenceAsync")]
    Task<DailyAchievementSnapshot> ReportPresenceAsync(QuavazoPresenceReportRequest request);

    [Alias("ApplyTimelineEventAsync")]
    Task<DailyAchievementSnapshot> ApplyTimelineEventAsync(DailyAchievementTimelineEventRequest request);

    [Alias("ApplyAchievementEventAsync")]
    Task<DailyAchievementSnapshot> ApplyAchievementEventAsync(AchievementEventRequest request);

    [Alias("UpdateConcurrencyAsync")]
    Task<DailyAchievementSnapshot> UpdateConcurrencyAsync(DailyAchievementConcurrencyUpdateRequest request);

    /// <summary>
    /// The caller supplies the UTC time that the refresh check is evaluated against.
    /// </summary>
    [Alias("RunCycleRefreshCheckAsync")]
    Task<DailyAchievementSnapshot> RunCycleRefreshCheckAsync(DateTime currentUtc);

    [Alias("EnsureActivatedAsync")]
    Task EnsureActivatedAsync();
}
