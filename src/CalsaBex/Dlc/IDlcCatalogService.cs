/*
 * Contract for getting DLC catalog snapshots, either through a warmup call or a plain snapshot
 * request.
 */
using System.Collections.Concurrent;

namespace CalsaBex.Dlc
{
    public interface IDlcCatalogService
    {
        Task<DlcCatalogSnapshot> WarmupAsync(CancellationToken cancellationToken = default);
        Task<DlcCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
    }
}
