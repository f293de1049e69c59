using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.Orleans;
using Orleans;

namespace CalsaBex.Application;

/// <summary>
/// Keeps the OpenCode runtime status in the system configuration grain, so every part of the host
/// sees the same status and it survives a restart of the runtime coordinator.
/// </summary>
public sealed class OpenCodeRuntimeStatusStore : IOpenCodeRuntimeStatusStore
{
    private readonly IGrainFactory _grainFactory;

    public OpenCodeRuntimeStatusStore(IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    public Task<OpenCodeRuntimeStatusSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return _grainFactory.GetSystemConfigurationGrain().GetOpenCodeRuntimeStatusAsync();
    }

    public Task SetSnapshotAsync(OpenCodeRuntimeStatusSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        cancellationToken.ThrowIfCancellationRequested();
        return _grainFactory.GetSystemConfigurationGrain().SetOpenCodeRuntimeStatusAsync(snapshot);
    }
}
