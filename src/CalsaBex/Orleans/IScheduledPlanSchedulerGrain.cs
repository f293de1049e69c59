using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

/// <summary>
/// Hero Assemble 固定时间发布的全局调度器 Grain。
/// 启动时加载 enabled plan 到内存注册表，定时检查到期触发。
/// AT_MOST_ONCE：同一 (planId, runDateKey) 不会重复执行。
/// </summary>
[Alias("CalsaBex.Orleans.IScheduledPlanSchedulerGrain")]
public interface IScheduledPlanSchedulerGrain : IGrainWithStringKey
{
    /// <summary>
    /// 激活时确保调度器已启动：注册 timer、从 DB 加载 enabled plan 到注册表。
    /// 由 platform 启动流程在 warmup 阶段调用。
    /// </summary>
    [Alias("EnsureStartedAsync")]
    Task EnsureStartedAsync();

    /// <summary>
    /// 当有 plan 变化（新增或删除）时被调用，
    /// 触发调度器重新从 DB 加载并同步注册表。
    /// </summary>
    [Alias("NotifyPlansChangedAsync")]
    Task NotifyPlansChangedAsync();

    /// <summary>
    /// 立即触发某个 plan 的执行（"立即执行"按钮）。
    /// OneWay 语义 - 调用方不等待执行完成。
    /// AT_MOST_ONCE：同一 (planId, runDateKey) 不会因为重复调用而重复执行。
    /// </summary>
    [Alias("StartManualRunAsync")]
    [OneWay]
    Task StartManualRunAsync(string planId);

    /// <summary>
    /// 确认某个 plan 的执行，WaitingForConfirmation 状态下继续执行。
    /// OneWay 语义 - 调用方不等待执行完成。
    /// 如果当前不是 WaitingForConfirmation 状态，则忽略调用并记录警告。
    /// </summary>
    [Alias("StartConfirmedRunAsync")]
    [OneWay]
    Task StartConfirmedRunAsync(string planId);
}
