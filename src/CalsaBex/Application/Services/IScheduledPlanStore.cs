#pragma warning disable CS8618, CS8625
#nullable disable
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;

namespace CalsaBex.Application.Services;

/// <summary>
/// Stores scheduled plans and performs atomic claim, trigger and mutation operations on them.
/// </summary>
public interface IScheduledPlanStore
{
    Task<IReadOnlyList<ScheduledPlan>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists only the plans that belong to one project.
    /// </summary>
    Task<IReadOnlyList<ScheduledPlan>> ListAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null when no plan has the id.
    /// </summary>
    Task<ScheduledPlan?> FindAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// 持久化计划定义并滚动同步精确的追踪/暂停键集合：时间类型变化（如 Once 变 Daily）
    /// 会让旧阶段的事实失效，随事务原地重置而非继续发现。
    /// </summary>
    Task<ScheduledPlan> SaveAsync(ScheduledPlan plan, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the whole stored plan.
    /// </summary>
    Task<ScheduledPlan> ReplaceAsync(ScheduledPlan plan, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns false when there was no plan to delete.
    /// </summary>
    Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures plan files exist for all stored plans.
    /// </summary>
    Task ReconcileFilesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Claims plans that are due before <paramref name="now"/> and advances them atomically.
    /// </summary>
    Task<IReadOnlyList<ClaimedRun>> ClaimDueAsync(DateTimeOffset now, CancellationToken cancellationToken = default);

    /// <summary>
    /// 订阅监听器的原子 Once 宣告：在一个事务、一次所有权 CAS 内采样跨项目额度，
    /// 回升时终态化 Once（零运行）、只读 Daily/Cron 或 Every，不推进也不宣称 Daily/Cron。
    /// </summary>
    Task<QuotaClaimResult> ClaimQuotaTriggeredAsync(
        TokenMonitorUsageSnapshotDto snapshot, DateTimeOffset now, CancellationToken cancellationToken = default);

    /// <summary>
    /// 原子取出额度触发暂存的 PendingAt 并用 CAS 清除槽位；计划已消失或暂存已过期时返回空。
    /// </summary>
    Task<ScheduledPlan?> TakePendingQuotaTriggerAsync(
        string id, DateTimeOffset now, CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears the pending quota trigger slot without taking its value.
    /// </summary>
    Task ClearPendingQuotaTriggerAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// 原子地对计划执行调用方变换并带所有权 CAS 保存。变换返回验证错误即零写入中止；
    /// 自管理时间变化确定性刷新滚动追踪/暂停键集合（会话 FK 不变）。
    /// </summary>
    Task<ScheduledPlanMutationResult> MutateAsync(
        string id,
        Func<ScheduledPlan, IReadOnlyList<ScheduledPlanValidationError>> mutation,
        DateTimeOffset now,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 返回某项目可见计划的报废来源 - 定义无法投影，或计划行不是当前定义计划
    /// 的内容指纹（含纯暂停差异，无缓存可沿用，另与存在性检测一同查看）。
    /// 伴随计划输入文件删除、驳回或编辑都会使询问无声消失；暴露故障事实直至该
    /// 计划重新变得可投影或被删除，绝不猜员工意图。
    /// </summary>
    Task<IReadOnlyList<ScheduledPlanDefinitionProblem>> GetProblemsAsync(
        Guid projectId, CancellationToken cancellationToken = default);
}
