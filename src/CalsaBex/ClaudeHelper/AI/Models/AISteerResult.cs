namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Provider delivery result recorded on a steering message.
/// </summary>
public enum AISteerResult
{
    /// <summary>
    /// Sent is 0, so a default-initialized result reads as Sent.
    /// </summary>
    Sent = 0,
    NotSteerable = 1,
    Accepted,
    Rejected,
    Delivered,
    NotDelivered,
    NotActive,
    NotAttempted,
    Failed
}
