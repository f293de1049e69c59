/*
 * Maps scheduled plans to input files and paths. It syncs or removes one plan's file, reconciles a
 * set of plans, and builds series and occurrence paths. Project existence comes from a separate
 * lookup interface.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    /// <summary>
    /// 计划输入文件的纯路径与投影边界。启动版本迁移会通过该边界按确定性 ID 复制计划输入文件。
    /// </summary>
    public interface IScheduledPlanInputFiles
    {
        /// <summary>
        /// 将自管理计划的可执行字段滚动投影到对应的单个计划输入文件。
        /// </summary>
        Task SyncPlanAsync(ScheduledPlan plan, CancellationToken cancellationToken = default);

        /// <summary>
        /// 计划删除或迁移清理时移除其计划输入文件，保证一个计划 ID 只映射一个计划输入来源。
        /// </summary>
        Task RemovePlanAsync(string planId, CancellationToken cancellationToken = default);

        /// <summary>
        /// 自管理计划会幂等同步；自管理仓储已知的私有文件会删除，但其他手写文件只报告。
        /// </summary>
        /// <param name="unreadableProjectIds">当前看不到项目定义的项目。这类项目的共享计划与计划输入文件
        /// 都原位保留，避免把暂时不可读误判为所有者删除；私有计划输入删除仍由此集合相对已知项目决定。</param>
        Task ReconcileAsync(
            IReadOnlyList<ScheduledPlan> plans,
            IReadOnlySet<string>? keepPlanIds = null,
            IReadOnlySet<Guid>? unreadableProjectIds = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Path of a plan's series file, derived from the plan id alone.
        /// </summary>
        string GetSeriesPath(string planId);

        /// <summary>
        /// Path of one occurrence, keyed by plan id and its original scheduled time.
        /// </summary>
        string GetOccurrencePath(string planId, DateTimeOffset originalAt);
    }

    /// <summary>
    /// Answers asynchronously whether a project id exists, apart from the file boundary above.
    /// </summary>
    public interface IScheduledPlanProjectLookup
    {
        Task<bool> ExistsAsync(Guid projectId, CancellationToken cancellationToken = default);
    }
}
