/*
 * Declares asynchronous reads of the whole effective DLC catalog as one snapshot, and of a single
 * catalog entry looked up by DLC id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application;

public interface IDlcEffectiveCatalogService
{
    Task<DlcEffectiveCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);

    Task<DlcEffectiveCatalogEntry> GetDlcAsync(
        string dlcId,
        CancellationToken cancellationToken = default);
}
