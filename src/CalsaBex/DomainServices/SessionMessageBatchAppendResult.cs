namespace CalsaBex.DomainServices;

/// <summary>
/// 历史消息批量补写结果。
/// </summary>
public sealed record SessionMessageBatchAppendResult
{
    /// <summary>
    /// 本次请求处理的历史消息条数。
    /// </summary>
    public required int RequestedCount { get; init; }

    /// <summary>
    /// 成功补写到会话历史投影的条数。
    /// </summary>
    public required int InsertedCount { get; init; }

    /// <summary>
    /// 因稳定幂等键重复而跳过的条数。
    /// </summary>
    public required int DuplicateCount { get; init; }
}
