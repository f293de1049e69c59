/*
 * Hands hero progression calls to one progression grain, which it gets from the Orleans grain
 * factory each time. Initialization and curve anchor reads go straight through. Execution reports
 * are checked before they are sent.
 */
using CalsaBex.DomainServices;
using global::Orleans;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

public class HeroProgressionService : IHeroProgressionService
{
    private readonly IGrainFactory grainFactory;

    public HeroProgressionService(IGrainFactory grainFactory)
    {
        this.grainFactory = grainFactory;
    }

    public Task EnsureInitializedAsync(
        CancellationToken cancellationToken = default)
    {
        return grainFactory.GetHeroProgressionGrain()
            .EnsureInitializedAsync();
    }

    public Task<long> GetCurveAnchorXpAsync(
        CancellationToken cancellationToken = default)
    {
        return grainFactory.GetHeroProgressionGrain().GetCurveAnchorXpAsync();
    }


    public async Task ReportExecutionAsync(
        HeroProgressionEvent progressionEvent,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(progressionEvent);
        // An event with a blank HeroId or ExecutionMessageId is dropped without an error. Only a
        // null event throws.
        if (string.IsNullOrWhiteSpace(progressionEvent.HeroId)
            || string.IsNullOrWhiteSpace(progressionEvent.ExecutionMessageId))
        {
            return;
        }

        await grainFactory.GetHeroProgressionGrain()
            .ReportExecutionAsync(progressionEvent);
    }
}
