using CalsaBex.Orleans;
using Orleans;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Web.Dlc;

/// <summary>
/// Reads a pack's access state from its DLC access-state grain, which resolves the host catalog
/// and program options; a feature is allowed only while that state is active.
/// </summary>
public sealed class DlcFeatureAccessService : IDlcFeatureAccessService
{
    private readonly IGrainFactory _grainFactory;

    public DlcFeatureAccessService(IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    public Task<DlcAccessStateSnapshot> GetAccessStateAsync(
        string dlcId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return _grainFactory.GetDlcAccessStateGrain(dlcId).GetAccessStateAsync();
    }

    public async Task<DlcFeatureGuardResult> GuardFeatureAsync(
        string dlcId,
        string featureKey,
        CancellationToken cancellationToken = default)
    {
        var snapshot = await GetAccessStateAsync(dlcId, cancellationToken);
        return new DlcFeatureGuardResult(featureKey, snapshot);
    }
}
