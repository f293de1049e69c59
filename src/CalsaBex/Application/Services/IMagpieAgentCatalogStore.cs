/*
 * Gets and sets a Magpie model catalog snapshot for each executor id, asynchronously; the result
 * of Get is nullable.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

public interface IMagpieAgentCatalogStore
{
    Task<MagpieModelCatalogSnapshot?> GetAsync(
        string executorId,
        CancellationToken cancellationToken = default);

    Task SetAsync(
        string executorId,
        MagpieModelCatalogSnapshot snapshot,
        CancellationToken cancellationToken = default);
}
