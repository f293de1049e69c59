namespace CalsaBex.Models;

/// <summary>
/// Response model for subscription verification
/// </summary>
[MessagePack.MessagePackObject]
public class SessionSubscriptionVerificationResponse
{
    /// <summary>
    /// Session ID that was verified
    /// </summary>
    [MessagePack.Key("sessionId")]
    public required SessionId SessionId { get; set; }

    /// <summary>
    /// Whether the current connection is subscribed to the session
    /// </summary>
    [MessagePack.Key("isActive")]
    public bool IsActive { get; set; }

    /// <summary>
    /// Group name that should be active (if subscribed)
    /// </summary>
    [MessagePack.Key("groupName")]
    public string? GroupName { get; set; }

    /// <summary>
    /// Explicitly distinguishes verified subscription membership from missing handshake.
    /// </summary>
    [MessagePack.Key("verificationState")]
    public string VerificationState { get; set; } = "not-subscribed";

    /// <summary>
    /// Reason why subscription might have failed
    /// </summary>
    [MessagePack.Key("reason")]
    public string? Reason { get; set; }
}
