/*
 * Reads and writes the VS Code server runtime snapshot by delegating both operations to the grain
 * from GetSystemConfigurationGrain. The cancellation tokens are not passed on to the grain calls.
 */
using Orleans;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

internal sealed class VsCodeServerRuntimeStatusStore : IVsCodeServerRuntimeStatusStore
{
    private readonly IGrainFactory _grainFactory;

    public VsCodeServerRuntimeStatusStore(IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    public Task<VsCodeServerRuntimeSnapshot?> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        return _grainFactory.GetSystemConfigurationGrain().GetVsCodeServerRuntimeStatusAsync();
    }

    public Task SetSnapshotAsync(VsCodeServerRuntimeSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        // A null snapshot is rejected before any grain call. Reading may still return null.
        ArgumentNullException.ThrowIfNull(snapshot);
        return _grainFactory.GetSystemConfigurationGrain()
            .SetVsCodeServerRuntimeStatusAsync(snapshot);
    }
}
