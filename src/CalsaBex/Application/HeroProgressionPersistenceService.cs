/*
 * Writes hero experience and level progression to the hero store and records matching history
 * entries. In the backfill path, per-hero totals derived from battle report execution statistics
 * overwrite every stored hero's progression, and each hero's last-gain fields are kept. In the
 * flush path, each hero's pending executions are replayed in completion order against the stored
 * total, and every step is clamped and re-leveled. The hero's progression is then written and
 * history events are collected. All history events are recorded in one batch after the hero loop.
 * Repository work runs through RunInUoWAsync, and curveAnchorXp is passed to every level
 * calculation.
 */
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application;

public class HeroProgressionPersistenceService : IHeroProgressionPersistenceService
{
    /// <summary>
    /// Source of the units of work; every repository access in this class goes through
    /// RunInUoWAsync on this provider.
    /// </summary>
    private IServiceProvider _serviceProvider;
    /// <summary>
    /// Supplies the execution statistics that the backfill totals are computed from.
    /// </summary>
    private readonly IHeroBattleReportReader _heroBattleReportReader;
    /// <summary>
    /// Receives the collected history events as one batch at the end of a flush.
    /// </summary>
    private readonly IHeroHistoryService _heroHistoryService;
    private readonly ILogger<HeroProgressionPersistenceService> _logger;


    public HeroProgressionPersistenceService(
        IServiceProvider serviceProvider,
        IHeroBattleReportReader heroBattleReportReader,
        IHeroHistoryService heroHistoryService,
        ILogger<HeroProgressionPersistenceService> logger)
    {
        _serviceProvider = serviceProvider;
        _heroBattleReportReader = heroBattleReportReader;
        _heroHistoryService = heroHistoryService;
        _logger = logger;
    }

    public Task<long> GetHighestPersistedExperienceAsync(CancellationToken cancellationToken = default)
    {
        // Loads every hero in a unit of work and takes the largest TotalExperience; with no heroes
        // the result is 0 rather than the exception Max would throw on an empty sequence.
        return _serviceProvider.RunInUoWAsync(async (IHeroRepository repository) =>
        {
            var heroes = await repository.GetListAsync();
            return heroes.Count == 0
                ? 0L
                : heroes.Max(hero => hero.TotalExperience);
        });
    }

    public async Task<IReadOnlyDictionary<string, long>> GetBackfillExperienceByHeroIdAsync(
        CancellationToken cancellationToken = default)
    {
        // The calculator maps these statistics to a total per hero id string; ApplyBackfillAsync
        // looks the ids up by exact key.
        var executions = await _heroBattleReportReader.GetExecutionStatisticsAsync(cancellationToken: cancellationToken);
        return HeroProgressionCalculator.CalculateStoredExperienceByHeroId(executions);
    }

    public Task ApplyBackfillAsync(
        long curveAnchorXp,
        IReadOnlyDictionary<string, long> backfillExperienceByHeroId,
        CancellationToken cancellationToken = default)
    {
        // Fails before any unit of work starts, so nothing is written for a null map.
        ArgumentNullException.ThrowIfNull(backfillExperienceByHeroId);

        return _serviceProvider.RunInUoWAsync(async (IHeroRepository repository) =>
        {
            // All stored snapshots are visited, so heroes with no entry in the map are reset to
            // zero experience rather than left unchanged.
            var snapshots = await repository.GetProgressionSnapshotsAsync(cancellationToken);
            foreach (var snapshot in snapshots)
            {
                // The key is the string form of the stored id, and the lookup is an ordinary
                // TryGetValue on the map, so its keys must match that form.
                var heroId = snapshot.HeroId.Value.ToString();
                var experience = backfillExperienceByHeroId.TryGetValue(heroId, out var computedExperience)
                    ? computedExperience
                    : 0L;
                // A negative computed total is raised to 0 before leveling.
                var summary = HeroProgressionCalculator.ResolveSummary(Math.Max(0L, experience), curveAnchorXp);
                var updated = await repository.UpdateProgressionAsync(
                    snapshot.HeroId,
                    CreateWriteModel(summary, snapshot.LastExperienceGain, snapshot.LastExperienceGainAtUtc),
                    cancellationToken);
                // A false result means the row was not updated; the hero is logged and the loop
                // continues with the next snapshot.
                if (!updated)
                {
                    _logger.LogWarning("Skipping progression backfill for missing hero {HeroId}", heroId);
                }
            }
        });
    }

    public Task FlushAsync(
        long curveAnchorXp,
        IReadOnlyDictionary<string, HeroProgressionPendingDelta> pendingByHeroId,
        CancellationToken cancellationToken = default)
    {
        // Thrown before the unit of work starts, so no partial flush happens on a null map.
        ArgumentNullException.ThrowIfNull(pendingByHeroId);

        return _serviceProvider.RunInUoWAsync(async (IHeroRepository repository) =>
        {
            // Keys that are not GUIDs, or are the empty GUID, are dropped here; they then find no
            // snapshot below and are logged as missing.
            var heroIds = pendingByHeroId.Keys
                .Select(TryParseHeroId)
                .Where(id => id.HasValue)
                .Select(id => id!.Value)
                .ToList();
            var snapshots = await repository.GetProgressionSnapshotsAsync(heroIds, cancellationToken);
            // Case-insensitive, so a pending key written in upper case still matches the stored
            // id's string form.
            var heroLookup = snapshots.ToDictionary(snapshot => snapshot.HeroId.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            var historyEvents = new List<HeroHistoryEventWriteModel>();

            foreach (var (heroId, pending) in pendingByHeroId)
            {
                // Heroes without a stored snapshot are skipped, and none of their pending
                // executions are applied.
                if (!heroLookup.TryGetValue(heroId, out var storedSnapshot))
                {
                    _logger.LogWarning("Skipping progression flush for missing hero {HeroId}", heroId);
                    continue;
                }

                // Completion time first, then message id by ordinal comparison, so executions with
                // equal times replay in the same order on every flush.
                var orderedExecutions = pending.PendingExecutions
                    .OrderBy(item => item.CompletedAtUtc)
                    .ThenBy(item => item.ExecutionMessageId, StringComparer.Ordinal)
                    .ToList();
                // A hero with no pending executions gets no update and no history.
                if (orderedExecutions.Count == 0)
                {
                    continue;
                }

                // computedSummary tracks the running stored total, and previousEventSummary tracks
                // the level that history events report as the starting point; the mapper may
                // resolve it differently from the calculator.
                var computedSummary = HeroProgressionCalculator.ResolveSummary(storedSnapshot.TotalExperience, curveAnchorXp);
                var previousEventSummary = HeroProgressionDtoMapper.ResolveSummary(storedSnapshot, curveAnchorXp);
                var totalAppliedExperience = 0L;
                DateTime? lastExperienceGainAtUtc = null;
                var heroHistoryEvents = new List<HeroHistoryEventWriteModel>();

                foreach (var execution in orderedExecutions)
                {
                    var executionPreviousSummary = computedSummary;
                    var executionPreviousEventSummary = previousEventSummary;
                    var attemptedExperienceDelta = execution.BaseGrantedExperience;
                    // Example of the clamp: total 1200, level start 1000, delta -500 gives
                    // projected 700, clamped to 1000. A negative grant can only remove experience
                    // down to the start of the current level.
                    var projectedExperience = executionPreviousSummary.TotalExperience + attemptedExperienceDelta;
                    var clampedExperience = attemptedExperienceDelta < 0L
                        ? Math.Max(executionPreviousSummary.CurrentLevelStartExperience, projectedExperience)
                        : Math.Max(0L, projectedExperience);
                    computedSummary = HeroProgressionCalculator.ResolveSummary(Math.Max(0L, clampedExperience), curveAnchorXp);
                    // The applied delta is measured from the re-resolved total, so it is whatever
                    // the calculator kept. In the clamp example it is -200, not -500.
                    var appliedBaseExperienceDelta = computedSummary.TotalExperience - executionPreviousSummary.TotalExperience;
                    // The sum of applied deltas across this hero's executions is written as the
                    // last gain.
                    totalAppliedExperience += appliedBaseExperienceDelta;
                    lastExperienceGainAtUtc = execution.CompletedAtUtc.ToUniversalTime();
                    heroHistoryEvents.AddRange(BuildHistoryEvents(
                        heroId,
                        execution,
                        executionPreviousEventSummary,
                        computedSummary,
                        appliedBaseExperienceDelta,
                        curveAnchorXp));
                    // The event baseline advances unless the step applied no experience yet the
                    // resolved level rose above it. In that case the baseline is held, and the
                    // next execution that adds experience reports those levels as level-ups.
                    if (appliedBaseExperienceDelta != 0L || computedSummary.CurrentLevel <= executionPreviousEventSummary.CurrentLevel)
                    {
                        previousEventSummary = computedSummary;
                    }
                }

                var updated = await repository.UpdateProgressionAsync(
                    storedSnapshot.HeroId,
                    CreateWriteModel(computedSummary, totalAppliedExperience, lastExperienceGainAtUtc ?? pending.LastExperienceGainAtUtc),
                    cancellationToken);
                // History is gathered only for heroes whose update succeeded, so no events are
                // recorded for a row that was not written.
                if (!updated)
                {
                    _logger.LogWarning("Skipping progression history for missing hero {HeroId}", heroId);
                    continue;
                }

                historyEvents.AddRange(heroHistoryEvents);
            }

            // One batch call for all heroes, made inside the same unit of work as the updates.
            if (historyEvents.Count > 0)
            {
                await _heroHistoryService.RecordBatchAsync(historyEvents, cancellationToken);
            }
        });
    }

    private static IEnumerable<HeroHistoryEventWriteModel> BuildHistoryEvents(
        string heroId,
        HeroProgressionPendingExecution execution,
        HeroProgressionSummary previousSummary,
        HeroProgressionSummary currentSummary,
        long appliedBaseExperienceDelta,
        long curveAnchorXp)
    {
        // A default completion time is replaced with the current UTC time.
        var occurredAtUtc = execution.CompletedAtUtc == default
            ? DateTime.UtcNow
            : execution.CompletedAtUtc.ToUniversalTime();
        // The requested amount is reported when non-zero; otherwise the granted amount stands in
        // for it in the summary, the flags and the payload.
        var baseGrantedExperience = execution.RequestedBaseExperience == 0L
            ? execution.BaseGrantedExperience
            : execution.RequestedBaseExperience;
        // Only these two source types show a Power amount in the summary and payload.
        var hasPowerReward = execution.SourceType is HeroProgressionSourceType.QuavazoGameDriver or HeroProgressionSourceType.QuavazoAdventure;
        var sourceCategory = execution.SourceType switch
        {
            HeroProgressionSourceType.QuavazoGameDriver => "quavazo-game-driver",
            HeroProgressionSourceType.QuavazoAdventure => "quavazo-adventure",
            _ => "hero-progression",
        };
        var sourceId = execution.SourceIdentity ?? execution.ExecutionMessageId;
        // Without an explicit value, consumed power defaults to the granted amount, floored at 0.
        var consumedPowerM = execution.ConsumedPowerM ?? Math.Max(0L, baseGrantedExperience);
        // Example: granted -500, applied -200 gives negativeXpClamped true. A positive grant
        // counts as clamped only when the applied delta is not negative and differs from it.
        var negativeXpClamped = baseGrantedExperience < 0L && appliedBaseExperienceDelta != baseGrantedExperience;
        var positiveXpClamped = baseGrantedExperience > 0L
            && appliedBaseExperienceDelta >= 0L
            && appliedBaseExperienceDelta != baseGrantedExperience;
        // Example: consumed power 2500 and applied 3 give "2.5K Power -> +3M XP"; without a Power
        // reward it reads "+3M completion reward".
        var summary = hasPowerReward
            ? $"{FormatPowerAmount(Math.Max(0L, consumedPowerM))} Power -> {FormatSignedExperienceM(appliedBaseExperienceDelta)} XP"
            : $"{FormatSignedExperienceM(appliedBaseExperienceDelta)} completion reward";
        // The experience event is skipped only when both the applied and the requested amounts are
        // zero.
        if (appliedBaseExperienceDelta != 0L || baseGrantedExperience != 0L)
        {
            yield return new HeroHistoryEventWriteModel
            {
                HeroId = heroId,
                EventType = HeroHistoryEventType.ExperienceGained,
                OccurredAtUtc = occurredAtUtc.AddTicks(1),
                SourceCategory = sourceCategory,
                SourceId = sourceId,
                Summary = summary,
                ExperienceDelta = appliedBaseExperienceDelta,
                LevelBefore = previousSummary.CurrentLevel,
                LevelAfter = currentSummary.CurrentLevel,
                PayloadJson = System.Text.Json.JsonSerializer.Serialize(new
                {
                    sourceType = execution.SourceType.ToString(),
                    sourceId,
                    executionMessageId = execution.ExecutionMessageId,
                    consumedPowerM = hasPowerReward ? consumedPowerM : (long?)null,
                    adventureRunId = execution.AdventureRunId,
                    adventurePluginId = execution.AdventurePluginId,
                    adventureSceneId = execution.AdventureSceneId,
                    adventureOutcomeFlavorId = execution.AdventureOutcomeFlavorId,
                    adventureResultTier = execution.AdventureResultTier,
                    adventureCompletionKey = execution.AdventureCompletionKey,
                    adventureTextArgs = execution.AdventureTextArgs is { Count: > 0 } ? execution.AdventureTextArgs : null,
                    levelAfter = currentSummary.CurrentLevel,
                    currentLevelStartExperience = currentSummary.CurrentLevelStartExperience,
                    nextLevelExperience = currentSummary.NextLevelExperience,
                    totalExperienceBefore = previousSummary.TotalExperience,
                    totalExperienceAfter = currentSummary.TotalExperience,
                    totalExperience = currentSummary.TotalExperience,
                    remainingExperienceToNextLevel = currentSummary.RemainingExperienceToNextLevel,
                    requestedBaseExperience = baseGrantedExperience,
                    effectiveBaseGrantedExperience = baseGrantedExperience,
                    appliedBaseExperienceDelta,
                    negativeXpClamped,
                    positiveXpClamped,
                })!,
                DedupeKey = $"hero-progression-xp:{sourceCategory}:{heroId}:{execution.ExecutionMessageId}",
            };
        }

        // Level-up events are appended after the experience event, lazily, as the caller
        // enumerates.
        foreach (var levelUpEvent in BuildLevelUpEvents(heroId, execution, occurredAtUtc, previousSummary, currentSummary, appliedBaseExperienceDelta, curveAnchorXp))
        {
            yield return levelUpEvent;
        }
    }

    private static IEnumerable<HeroHistoryEventWriteModel> BuildLevelUpEvents(
        string heroId,
        HeroProgressionPendingExecution execution,
        DateTime occurredAtUtc,
        HeroProgressionSummary previousSummary,
        HeroProgressionSummary currentSummary,
        long experienceDelta,
        long curveAnchorXp)
    {
        // Level-ups are emitted only when experience was added and the level rose above the
        // baseline.
        if (experienceDelta <= 0L || currentSummary.CurrentLevel <= previousSummary.CurrentLevel)
        {
            yield break;
        }

        var sourceCategory = execution.SourceType switch
        {
            HeroProgressionSourceType.QuavazoGameDriver => "quavazo-game-driver",
            HeroProgressionSourceType.QuavazoAdventure => "quavazo-adventure",
            _ => "hero-progression",
        };
        var sourceId = execution.SourceIdentity ?? execution.ExecutionMessageId;
        var previousDisplayedLevel = previousSummary.CurrentLevel;

        // One event per level crossed. Example: baseline 3 and current 5 give events 3→4 and 4→5,
        // each carrying the whole delta of the execution.
        for (var levelAfter = previousDisplayedLevel + 1; levelAfter <= currentSummary.CurrentLevel; levelAfter++)
        {
            // Boundary values for each crossed level come from the calculator, using the final
            // total and that level.
            var boundary = HeroProgressionCalculator.ResolveLevelBoundary(currentSummary.TotalExperience, levelAfter, curveAnchorXp);
            var levelBefore = levelAfter - 1;
            yield return new HeroHistoryEventWriteModel
            {
                HeroId = heroId,
                EventType = HeroHistoryEventType.LevelUp,
                OccurredAtUtc = occurredAtUtc,
                SourceCategory = sourceCategory,
                SourceId = sourceId,
                Summary = $"Reached Lv.{levelAfter}",
                LevelBefore = levelBefore,
                LevelAfter = levelAfter,
                ExperienceDelta = experienceDelta,
                PayloadJson = System.Text.Json.JsonSerializer.Serialize(new
                {
                    sourceType = execution.SourceType.ToString(),
                    sourceId,
                    levelBefore,
                    levelAfter,
                    adventureRunId = execution.AdventureRunId,
                    adventurePluginId = execution.AdventurePluginId,
                    adventureSceneId = execution.AdventureSceneId,
                    adventureOutcomeFlavorId = execution.AdventureOutcomeFlavorId,
                    adventureResultTier = execution.AdventureResultTier,
                    adventureCompletionKey = execution.AdventureCompletionKey,
                    adventureTextArgs = execution.AdventureTextArgs is { Count: > 0 } ? execution.AdventureTextArgs : null,
                    currentLevelStartExperience = boundary.CurrentLevelStartExperience,
                    nextLevelExperience = boundary.NextLevelExperience,
                    totalExperienceAfter = boundary.TotalExperience,
                    totalExperience = boundary.TotalExperience,
                    remainingExperienceToNextLevel = boundary.RemainingExperienceToNextLevel,
                    executionMessageId = execution.ExecutionMessageId,
                })!,
                DedupeKey = $"hero-progression-level:{sourceCategory}:{heroId}:{execution.ExecutionMessageId}:{levelBefore}:{levelAfter}",
            };
        }
    }

    private static string FormatSignedExperienceM(long value)
    {
        // Zero is written without a sign; otherwise 5 becomes "+5M" and -5 becomes "-5M".
        if (value == 0L)
        {
            return "0M";
        }

        var sign = value > 0L ? "+" : "-";
        return $"{sign}{Math.Abs(value)}M";
    }

    private static string FormatPowerAmount(long value)
    {
        // Negative amounts display as 0. Values below 1,000 use "N0", which groups digits by the
        // current culture.
        var safeValue = Math.Max(0L, value);
        if (safeValue < 1_000L)
        {
            return safeValue.ToString("N0");
        }

        if (safeValue < 1_000_000L)
        {
            // Values from 1,000 up to 999,999 are shown in thousands, for example 150,000 as
            // "150K".
            return FormatCompactPowerUnit(safeValue, 1_000L, "K");
        }

        // Example: 1,234,567 becomes 1.234567 and is shown as "1.2M".
        return FormatCompactPowerUnit(safeValue, 1_000_000L, "M");
    }

    private static string FormatCompactPowerUnit(long value, long divisor, string suffix)
    {
        var normalized = (decimal)value / divisor;
        // Values of 100 or more are rounded to whole units, and smaller ones to one decimal.
        // Decimal Math.Round defaults to rounding half to even, so 2,250 gives "2.2K", and 999,999
        // gives "1000K" rather than switching to M.
        var text = normalized >= 100m
            ? Math.Round(normalized, 0).ToString("0")
            : Math.Round(normalized, 1).ToString("0.#");
        return $"{text}{suffix}";
    }

    private static HeroProgressionWriteModel CreateWriteModel(
        HeroProgressionSummary summary,
        long lastExperienceGain,
        DateTime? lastExperienceGainAtUtc)
    {
        // A null summary throws here, before any write model is built.
        ArgumentNullException.ThrowIfNull(summary);

        return new HeroProgressionWriteModel
        {
            TotalExperience = summary.TotalExperience,
            CurrentLevel = summary.CurrentLevel,
            CurrentLevelStartExperience = summary.CurrentLevelStartExperience,
            NextLevelExperience = summary.NextLevelExperience,
            LastExperienceGain = lastExperienceGain,
            LastExperienceGainAtUtc = lastExperienceGainAtUtc?.ToUniversalTime(),
        };
    }

    private static HeroId? TryParseHeroId(string heroId)
    {
        // Unparsable text and the empty GUID both give null, and the caller drops both.
        if (!Guid.TryParse(heroId, out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            return null;
        }

        return HeroId.From(parsedHeroId);
    }
}
