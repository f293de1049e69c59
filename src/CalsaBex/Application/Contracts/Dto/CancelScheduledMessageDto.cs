namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Response DTO for canceling a scheduled message or remake via MCP.
/// </summary>
public class CancelScheduledMessageDto
{
    public required string SessionId { get; set; }

    public required bool Success { get; set; }

    public required string ScheduledMessageId { get; set; }

    /// <summary>
    /// Required, so every cancel response states how many scheduled items the session still has.
    /// </summary>
    public required int RemainingScheduledCount { get; set; }

    public required string Message { get; set; }
}
