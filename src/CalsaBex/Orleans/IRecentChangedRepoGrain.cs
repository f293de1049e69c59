using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// 最近变更仓库 Grain 接口。
/// 作为全系统唯一的单例 Grain，内部维护一个内存列表，
/// 有新记录时插入，过期（超过 1 小时）记录自动清理。
/// </summary>
[Alias("CalsaBex.Orleans.IRecentChangedRepoGrain")]
public interface IRecentChangedRepoGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// 记录一个被修改的仓库。
    /// 如果相同路径已存在则更新时间（去重）。
    /// </summary>
    [Alias("RecordAsync")]
    Task RecordAsync(RecentChangedRepoEntry change);

    /// <summary>
    /// 获取所有未过期的变更记录（已自动清理过期项）。
    /// </summary>
    [Alias("GetAsync")]
    Task<List<RecentChangedRepoEntry>> GetAsync();
}
