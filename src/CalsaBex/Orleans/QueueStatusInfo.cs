using System.Collections.Generic;

using Orleans;
using Orleans.Serialization;

namespace CalsaBex.Orleans;

/// <summary>
/// 队列状态信息 (Orleans 兼容)
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.QueueStatusInfo")]
public record QueueStatusInfo
{
    /// <summary>
    /// 队列消息数量
    /// </summary>
    [Id(0)]
    public required int Count { get; init; }

    /// <summary>
    /// 队列消息摘要列表
    /// </summary>
    [Id(1)]
    public required List<QueueMessageSummary> Messages { get; init; } = new();

    /// <summary>
    /// 调度器待执行消息列表
    /// </summary>
    [Id(2)]
    public List<ScheduledMessageSummary>? ScheduledMessages { get; init; } = new();
}
