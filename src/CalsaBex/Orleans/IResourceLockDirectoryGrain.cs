using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// 资源锁注册表 Grain。
/// 以单一 key 作为锁注册表，维护当前活跃的锁 ID 列表。
/// 由 ResourceLockGrain 在获取和释放时同步更新。
/// </summary>
[Alias("CalsaBex.Orleans.IResourceLockDirectoryGrain")]
public interface IResourceLockDirectoryGrain : IGrainWithStringKey
{
    /// <summary>新增一个活跃锁到注册表。</summary>
    [Alias("AddAsync")]
    Task AddAsync(string lockId);

    /// <summary>从注册表中移除一个已过期或已释放的锁。</summary>
    [Alias("RemoveAsync")]
    Task RemoveAsync(string lockId);

    /// <summary>获取当前所有活跃的锁 ID 列表。</summary>
    [Alias("ListAsync")]
    Task<IReadOnlyList<string>> ListAsync();
}
