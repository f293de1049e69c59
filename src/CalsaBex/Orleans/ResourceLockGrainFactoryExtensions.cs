/*
 * Wraps grain lookups for resource locks. Each lock grain is keyed by its normalized lock id, and
 * one directory grain under a fixed key lists the registered ids. Listing busy locks first reads
 * that directory, then snapshots every listed lock.
 */
namespace CalsaBex.Orleans;

using global::Orleans;

public static class ResourceLockGrainFactoryExtensions
{
    /// <summary>
    /// 资源锁目录使用固定逻辑 key，用于枚举所有已注册 IResourceLockGrain。
    /// </summary>
    public const string DirectoryGrainKey = "default";

    /// <summary>
    /// The id is used unchanged as the grain key, so callers must normalize it first, or different
    /// spellings reach different grains.
    /// </summary>
    public static IResourceLockGrain GetResourceLockGrain(this IGrainFactory grainFactory, string normalizedLockId)
    {
        return grainFactory.GetGrain<IResourceLockGrain>(normalizedLockId);
    }

    public static IResourceLockDirectoryGrain GetResourceLockDirectoryGrain(this IGrainFactory grainFactory)
    {
        return grainFactory.GetGrain<IResourceLockDirectoryGrain>(DirectoryGrainKey);
    }

    public static async Task<IReadOnlyList<ResourceLockSnapshot>> ListBusyResourceLocksAsync(this IGrainFactory grainFactory)
    {
        IReadOnlyList<string> lockIds = await grainFactory.GetResourceLockDirectoryGrain().ListAsync();
        // All snapshot calls run at once; if any one fails, WhenAll faults and the whole listing
        // fails.
        ResourceLockSnapshot[] snapshots = await Task.WhenAll(
            lockIds
                .Select(lockId => grainFactory.GetResourceLockGrain(lockId).GetSnapshotAsync()));

        // The ordinal sort gives a culture-independent order, for example "B" before "a".
        return snapshots
            .Where(snapshot => snapshot.IsBusy)
            .OrderBy(snapshot => snapshot.LockId, StringComparer.Ordinal)
            .ToList();
    }
}
