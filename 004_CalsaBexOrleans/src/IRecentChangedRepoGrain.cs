using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// 最近变更仓库记录（1 小时内被 Agent 修改过的 Git 仓库）。
/// 存储在一个单例 Orleans Grain 中，由 PI 和 Qoder 执行的 Git 写命令时更新，
/// Web 前端通过 API 按需查询以渲染 HAGIBOX 冰墙蓝色动效。
/// </summary>
[GenerateSerializer]
public sealed record RecentChangedRepoEntry
{
    /// <summary>Git 仓库绝对路径（主键）</summary>
    [Id(0)] public string RepoPath { get; init; } = string.Empty;

    /// <summary>仓库名称（用于日志显示）</summary>
    [Id(1)] public string RepoName { get; init; } = string.Empty;

    /// <summary>记录时间（ticks）</summary>
    [Id(2)] public long RecordedAt { get; init; }
}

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
