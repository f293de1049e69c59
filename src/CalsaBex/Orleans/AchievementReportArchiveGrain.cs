/*
 * Stores one archived achievement report per grain key and keeps it across activations.
 * GetSnapshotAsync returns the stored snapshot, or builds a placeholder from the grain key when
 * nothing has been stored. SetSnapshotAsync normalizes the report date, copies the incoming
 * snapshot into new objects and persists them. ResetStateAsync clears the stored state and then
 * deactivates the grain.
 */
using Orleans;
using Orleans.Core;
using Orleans.Runtime;
using CalsaBex.Orleans.State;
using System.Globalization;

namespace CalsaBex.Orleans;

internal sealed class AchievementReportArchiveGrain(
    [PersistentState("achievement-report-archive", "Default")]
    IPersistentState<AchievementReportArchiveState> state)
    : Grain, IAchievementReportArchiveGrain, IResettableGrain
{
    public Task ResetStateAsync()
    {
        return GrainResetHelper.ClearAndDeactivateAsync(state, null, DeactivateOnIdle);
    }

    public Task<AchievementReportArchiveSnapshot> GetSnapshotAsync()
    {
        // The placeholder is built on each call and is never written to state, so a read does not
        // create stored data.
        return Task.FromResult(state.State.Snapshot ?? BuildMissingSnapshot(this.GetPrimaryKeyString()));
    }

    public async Task SetSnapshotAsync(AchievementReportArchiveSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // A snapshot date that is missing or not in yyyy-MM-dd form is replaced by the grain key.
        var reportDate = NormalizeReportDateKey(snapshot.ReportDate, this.GetPrimaryKeyString());
        // The stored value is built from new objects, including each pending hint, rather than
        // holding on to the incoming instance.
        state.State.Snapshot = new AchievementReportArchiveSnapshot
        {
            ReportDate = reportDate,
            ArchivedAtUtc = snapshot.ArchivedAtUtc,
            HasArchiveData = snapshot.HasArchiveData,
            CompletedCount = snapshot.CompletedCount,
            TotalCount = snapshot.TotalCount,
            CompletionRate = snapshot.CompletionRate,
            LatestUnlocked = snapshot.LatestUnlocked == null
                ? null
                : new AchievementReportLatestUnlockedSnapshot
                {
                    CanonicalKey = snapshot.LatestUnlocked.CanonicalKey,
                    NameKey = snapshot.LatestUnlocked.NameKey,
                    SourceKind = snapshot.LatestUnlocked.SourceKind,
                    UnlockedAtUtc = snapshot.LatestUnlocked.UnlockedAtUtc,
                    ProgressAfter = snapshot.LatestUnlocked.ProgressAfter,
                    Target = snapshot.LatestUnlocked.Target,
                    RewardAmount = snapshot.LatestUnlocked.RewardAmount
                },
            PendingHints = snapshot.PendingHints
                .Select(item => new AchievementReportPendingHintSnapshot
                {
                    CanonicalKey = item.CanonicalKey,
                    NameKey = item.NameKey,
                    GoalType = item.GoalType,
                    Progress = item.Progress,
                    Target = item.Target,
                    RemainingCount = item.RemainingCount,
                    CompletionRate = item.CompletionRate
                })
                .ToList()
        };
        // Without this write the change would live only in memory and be lost when the grain
        // deactivates.
        await state.WriteStateAsync();
    }

    private static AchievementReportArchiveSnapshot BuildMissingSnapshot(string reportDateKey)
    {
        return new AchievementReportArchiveSnapshot
        {
            ReportDate = NormalizeReportDateKey(reportDateKey, reportDateKey),
            ArchivedAtUtc = null,
            HasArchiveData = false,
            CompletedCount = 0,
            TotalCount = DailyAchievementCatalog.All.Count,
            CompletionRate = 0,
            LatestUnlocked = null,
            PendingHints = new List<AchievementReportPendingHintSnapshot>()
        };
    }

    private static string NormalizeReportDateKey(string? reportDate, string fallback)
    {
        // A valid value is parsed and then formatted again, so the result is always yyyy-MM-dd.
        // Assuming and adjusting to UTC stops a local offset from moving the date. A null input
        // fails the parse and returns the fallback.
        return DateTime.TryParseExact(
                reportDate,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                out var parsed)
            ? parsed.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : fallback;
    }
}
