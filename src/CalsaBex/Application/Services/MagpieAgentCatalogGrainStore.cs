/*
 * Reads and writes model catalog snapshots for each executor id by forwarding to an Orleans grain
 * obtained from the injected grain factory. The class keeps no state besides that factory.
 */
using Orleans;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

public sealed class MagpieAgentCatalogGrainStore : IMagpieAgentCatalogStore
{
    private readonly IGrainFactory _grainFactory;

    public MagpieAgentCatalogGrainStore(IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    public Task<MagpieModelCatalogSnapshot?> GetAsync(
        string executorId,
        CancellationToken cancellationToken = default)
    {
        // The grain reference is resolved from executorId on every call rather than cached, and
        // the same applies to SetAsync.
        return _grainFactory.GetMagpieAgentCatalogGrain(executorId).GetSnapshotAsync();
    }

    public Task SetAsync(
        string executorId,
        MagpieModelCatalogSnapshot snapshot,
        CancellationToken cancellationToken = default)
    {
        return _grainFactory.GetMagpieAgentCatalogGrain(executorId).SetSnapshotAsync(snapshot);
    }
}
