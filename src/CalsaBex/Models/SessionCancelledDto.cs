namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO (Session cancelled notification)
/// </summary>
[MessagePack.MessagePackObject]
public class SessionCancelledDto : SignalRDtoBase
{
    /// <summary>
    /// Session ID that was cancelled
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("sessionId")]
    public required string SessionId { get; set; }

    /// <summary>
    /// Whether cancellation succeeded (true) or failed (false)
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("success")]
    public required bool Success { get; set; }

    /// <summary>
    /// Human-readable message about the cancellation result
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("message")]
    public required string Message { get; set; }

    /// <summary>
    /// Number of messages that were in the queue and cleared (optional)
    /// </summary>
    [MessagePack.Key("messagesCleared")]
    public int? MessagesCleared { get; set; }

    /// <summary>
    /// Type of cancellation: "task", "queue", or "both"
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("cancelType")]
    public required string CancelType { get; set; }

    /// <summary>
    /// The runtime run id that produced the terminal state, when available.
    /// null means the server could not attribute terminal state to a single run, so low-priority clients should resync instead of applying this directly.
    /// </summary>
    [MessagePack.Key("runId")]
    public string? RunId { get; set; }

    /// <summary>
    /// Sets the tag and leaves Target null, as in the queue update. The required members force
    /// callers to supply the session, success flag, message and cancel type.
    /// </summary>
    public SessionCancelledDto()
    {
        Type = "session.cancelled.v1";
        Target = null;
    }
}
