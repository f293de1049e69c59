/*
 * Fetches today's hero battle report and the hero list at the same time. It keeps only report
 * heroes that are enabled, writable, non-built-in and active, up to the limit. The static builder
 * then maps each one to a dashboard card stamped with the report's generation time, and the load
 * filter uses the builder's activity check.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

[AutoConstructor]
internal partial class HeroRealtimeDashboardGrainDbService : DomainService
{
    private readonly IHeroBattleReportService _heroBattleReportService;
    private readonly IHeroRepository _heroRepository;
    private readonly TimeProvider _timeProvider;

    internal async Task<HeroRealtimeDashboardBaseData> LoadBaseDataAsync(
        int limit,
        CancellationToken cancellationToken = default
    )
    {
        var localDayBoundary = CalsaBex.Models.LocalDayBoundary.FromTimeProvider(_timeProvider);
        // The report is requested for the local date derived from the time provider's day
        // boundary, not for the UTC date.
        var localNow = localDayBoundary.GetLocalDate(_timeProvider.GetUtcNow().UtcDateTime);
        var reportTask = _heroBattleReportService.GetDailyHeroBattleReportAsync(
            localNow,
            cancellationToken
        );
        var eligibleHeroesTask = _heroRepository.GetListAsync();

        // Both lookups run concurrently, so the later awaits only read results that are already
        // complete.
        await Task.WhenAll(reportTask, eligibleHeroesTask);

        var eligibleHeroes = await eligibleHeroesTask;
        // Ids are compared as strings, ignoring case, so a report HeroId written in a different
        // letter case still matches.
        var eligibleHeroIds = eligibleHeroes
            .Where(hero => hero.IsEnabled && !hero.IsReadOnly && !hero.IsBuiltIn)
            .Select(hero => hero.Id.ToString())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var report = await reportTask;
        // Take runs after both filters, so the limit counts only kept heroes. With limit 3 and one
        // excluded hero among the first three in the report, the fourth report hero is included.
        var rankedHeroes = report
            .Heroes.Where(hero => eligibleHeroIds.Contains(hero.HeroId))
            .Where(HeroRealtimeDashboardSnapshotBuilder.IsMeaningfulHero)
            .Take(limit)
            .ToList();

        return new HeroRealtimeDashboardBaseData(report.GeneratedAtUtc, rankedHeroes);
    }
}

internal sealed record HeroRealtimeDashboardBaseData(
    DateTime GeneratedAtUtc,
    IReadOnlyList<HeroBattleReportHeroDto> RankedHeroes
);

internal static class HeroRealtimeDashboardSnapshotBuilder
{
    internal static HeroRealtimeDashboardSnapshot Build(
        HeroRealtimeDashboardBaseData baseData,
        int limit
    )
    {
        var items = baseData
            .RankedHeroes.Take(limit)
            .Select(MapHero)
            .ToList();

        return new HeroRealtimeDashboardSnapshot
        {
            GeneratedAtUtc = baseData.GeneratedAtUtc,
            Items = items
        };
    }

    /// <summary>
    /// A hero qualifies if its status is "active" in any letter case, or if any of its five
    /// counters is positive. A hero with every counter at zero and another status is dropped.
    /// </summary>
    internal static bool IsMeaningfulHero(HeroBattleReportHeroDto hero)
    {
        return string.Equals(hero.Status, "active", StringComparison.OrdinalIgnoreCase)
            || hero.BattleScore > 0
            || hero.ExecutionCount > 0
            || hero.ToolCallCount > 0
            || hero.TotalTokens > 0
            || hero.TotalDurationMs > 0;
    }

    private static HeroRealtimeDashboardCard MapHero(HeroBattleReportHeroDto hero)
    {
        return new HeroRealtimeDashboardCard
        {
            HeroId = hero.HeroId,
            HeroName = hero.HeroName,
            HeroIcon = hero.HeroIcon,
            ExecutorType = hero.ExecutorType,
            Rank = hero.Rank,
            Status = hero.Status,
            Grade = hero.Grade
        };
    }
}
