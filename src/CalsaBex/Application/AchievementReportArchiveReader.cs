/*
 * Reads the archived daily achievement summary for one report date from an Orleans grain and maps
 * it into the battle-report DTO. Nested latest-unlocked and pending-hint items are copied field by
 * field. Any exception thrown while fetching or mapping is logged and replaced by a fixed empty
 * summary. Callers therefore only see an exception from the cancellation check made before the
 * grain call.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

public sealed class AchievementReportArchiveReader : IAchievementReportArchiveReader
{
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<AchievementReportArchiveReader> _logger;

    public AchievementReportArchiveReader(
        IGrainFactory grainFactory,
        ILogger<AchievementReportArchiveReader> logger)
    {
        _grainFactory = grainFactory;
        _logger = logger;
    }

    public async Task<HeroBattleReportAchievementSummaryDto> GetAsync(DateOnly reportDate, CancellationToken cancellationToken = default)
    {
        // Cancellation is observed only here. The token is not passed to GetSnapshotAsync, so a
        // cancellation requested after this line does not stop the grain call.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // The grain is looked up by report date, so each date reads its own archive snapshot.
            var snapshot = await _grainFactory.GetAchievementReportArchiveGrain(reportDate).GetSnapshotAsync();
            // LatestUnlocked stays null when the snapshot has none. PendingHints is materialised
            // with ToList, so the DTO holds its own list rather than a deferred query.
            return new HeroBattleReportAchievementSummaryDto
            {
                HasArchiveData = snapshot.HasArchiveData,
                CompletedCount = snapshot.CompletedCount,
                TotalCount = snapshot.TotalCount,
                CompletionRate = snapshot.CompletionRate,
                LatestUnlocked = snapshot.LatestUnlocked is null
                    ? null
                    : new HeroBattleReportLatestUnlockedAchievementDto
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
                    .Select(item => new HeroBattleReportPendingAchievementHintDto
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
        }
        catch (Exception exception)
        {
            // The warning keeps the exception and the report date, so the fallback can be traced
            // in the logs.
            _logger.LogWarning(
                exception,
                "Failed to load achievement report archive for report date {ReportDate}. Falling back to a stable empty summary.",
                reportDate);
            return BuildMissingArchiveSummary();
        }
    }

    private static HeroBattleReportAchievementSummaryDto BuildMissingArchiveSummary()
    {
        // TotalCount comes from the daily catalog rather than being 0. With a catalog of 10
        // entries, the fallback reads 0 of 10 completed instead of 0 of 0. PendingHints is an
        // empty list, never null.
        return new HeroBattleReportAchievementSummaryDto
        {
            HasArchiveData = false,
            CompletedCount = 0,
            TotalCount = DailyAchievementCatalog.All.Count,
            CompletionRate = 0,
            LatestUnlocked = null,
            PendingHints = new List<HeroBattleReportPendingAchievementHintDto>()
        };
    }
}
