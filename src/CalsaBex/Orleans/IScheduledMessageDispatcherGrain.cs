using System;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

/// <summary>
/// 消息级定时器的唯一调度器 Grain。
/// 启动时从 SessionGrain 聚合状态恢复注册表，周期性扫描并通知到期 Session 释放消息。
/// </summary>
[Alias("CalsaBex.Orleans.IScheduledMessageDispatcherGrain")]
public interface IScheduledMessageDispatcherGrain : IGrainWithStringKey
{
    /// <summary>确保调度 Tick 流已启动（幂等）。</summary>
    [Alias("EnsureStartedAsync")]
    [AlwaysInterleave]
    Task EnsureStartedAsync();

    /// <summary>注册（或更新）某个 Session 的最早到期时间。</summary>
    [Alias("RegisterAsync")]
    [OneWay]
    [AlwaysInterleave]
    Task RegisterAsync(string sessionId, DateTime dueAtUtc);

    /// <summary>从调度注册表移除某个 Session（该 Session 已无到期消息）。</summary>
    [Alias("UnregisterAsync")]
    [OneWay]
    [AlwaysInterleave]
    Task UnregisterAsync(string sessionId);

    /// <summary>查询（测试/诊断用）当前已注册的某个 Session 最早到期时间。</summary>
    [Alias("GetEarliestDueAsync")]
    [AlwaysInterleave]
    Task<DateTime?> GetEarliestDueAsync(string sessionId);
}
