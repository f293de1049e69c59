namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 撤销待发送消息响应
/// </summary>
public class CancelPendingMessageDto
{
    /// <summary>
    /// 会话ID
    /// </summary>
    public required string SessionId { get; set; }

    /// <summary>
    /// 是否成功撤销
    /// </summary>
    public required bool Success { get; set; }

    /// <summary>
    /// 被撤销的队列索引
    /// </summary>
    public required int QueueIndex { get; set; }

    /// <summary>
    /// 剩余队列数量
    /// </summary>
    public required int RemainingCount { get; set; }

    /// <summary>
    /// 撤销消息的简要描述
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// 被撤销消息的详细信息
    /// </summary>
    public CancelledMessageInfo? CancelledMessage { get; set; }
}
