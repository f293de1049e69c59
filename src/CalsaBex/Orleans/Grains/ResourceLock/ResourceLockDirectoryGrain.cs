/*
 * Keeps a deduplicated list of lock ids in grain storage and serves it in ordinal order. The
 * in-memory sorted set is filled from stored state on activation. Each add or remove that actually
 * changes the set writes the whole set back as a new list.
 */
using Orleans.Runtime;

namespace CalsaBex.Orleans.Grains.ResourceLock;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.Grains.ResourceLock.ResourceLockDirectoryState")]
public sealed class ResourceLockDirectoryState
{
    [Id(0)]
    public List<string> LockIds { get; set; } = [];
}

public sealed class ResourceLockDirectoryGrain : Grain, IResourceLockDirectoryGrain
{
    private IPersistentState<ResourceLockDirectoryState> _state;
    private readonly SortedSet<string> _lockIds;

    public ResourceLockDirectoryGrain(
        [PersistentState("resource-lock-directory", "Default")]
        IPersistentState<ResourceLockDirectoryState> state)
    {
        _state = state;
        _lockIds = new SortedSet<string>(StringComparer.Ordinal);
    }

    public override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Stored state may be null or hold no ids before the first write, and either case leaves
        // the set empty.
        foreach (var lockId in _state.State?.LockIds ?? [])
        {
            _lockIds.Add(lockId);
        }

        return base.OnActivateAsync(cancellationToken);
    }

    public async Task AddAsync(string lockId)
    {
        // Add returns false for a duplicate id, so repeating an add skips the storage write.
        if (_lockIds.Add(lockId))
        {
            await PersistAsync();
        }
    }

    public async Task RemoveAsync(string lockId)
    {
        if (_lockIds.Remove(lockId))
        {
            await PersistAsync();
        }
    }

    public Task<IReadOnlyList<string>> ListAsync() =>
        Task.FromResult<IReadOnlyList<string>>(_lockIds.ToList());

    private Task PersistAsync()
    {
        _state.State = new ResourceLockDirectoryState
        {
            LockIds = _lockIds.ToList()
        };
        return _state.WriteStateAsync();
    }
}
