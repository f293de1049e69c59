namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO (Queue updated notification)
/// </summary>
[MessagePack.MessagePackObject]
public class SessionQueueUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Session ID
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("sessionId")]
    public required string SessionId { get; set; }

    /// <summary>
    /// Current queue count (0 = empty)
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("queueCount")]
    public required int QueueCount { get; set; }

    /// <summary>
    /// Whether currently processing
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("isProcessing")]
    public required bool IsProcessing { get; set; }

    /// <summary>
    /// Target is explicitly null, so no group is set here and routing is left to the sender.
    /// SessionId is a plain string, unlike the SessionId value type used elsewhere.
    /// </summary>
    public SessionQueueUpdatedDto()
    {
        Type = "session.queue.updated.v1";
        Target = null;
    }
}
