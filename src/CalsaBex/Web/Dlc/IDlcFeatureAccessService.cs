/*
 * Checks DLC access. One call returns the access state snapshot for a DLC id, and the other guards
 * one named feature within that DLC.
 */
using CalsaBex.Orleans;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Web.Dlc;

public interface IDlcFeatureAccessService
{
    Task<DlcAccessStateSnapshot> GetAccessStateAsync(
        string dlcId,
        CancellationToken cancellationToken = default);

    Task<DlcFeatureGuardResult> GuardFeatureAsync(
        string dlcId,
        string featureKey,
        CancellationToken cancellationToken = default);
}
