/*
 * Returns a dashboard snapshot of the top heroes. It clamps the requested limit, loads base data
 * inside a unit of work through the grain's database service, and then builds the snapshot from
 * that data.
 */
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.DomainServices;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Orleans;

internal sealed class HeroRealtimeDashboardGrain(IRootServiceProvider serviceProvider)
    : Grain,
      IHeroRealtimeDashboardGrain
{
    private const int DefaultLimit = 3;
    private const int MaxLimit = 10;

    public async Task<HeroRealtimeDashboardSnapshot> GetRealtimeDashboardSnapshotAsync(int limit)
    {
        var normalizedLimit = NormalizeLimit(limit);
        var baseData = await serviceProvider.RunInUoWAsync(
            async (HeroRealtimeDashboardGrainDbService dbService) =>
                await dbService.LoadBaseDataAsync(normalizedLimit)
        );

        return HeroRealtimeDashboardSnapshotBuilder.Build(baseData, normalizedLimit);
    }

    private static int NormalizeLimit(int limit)
    {
        // Zero or negative limits fall back to 3, and larger ones are capped at 10. For example, a
        // request of -1 yields 3 and a request of 25 yields 10.
        return limit <= 0 ? DefaultLimit : Math.Min(limit, MaxLimit);
    }
}
