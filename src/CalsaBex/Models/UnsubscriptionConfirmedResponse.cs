namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO (Unsubscription confirmation response)
/// </summary>
[MessagePack.MessagePackObject]
public class UnsubscriptionConfirmedResponse : SignalRDtoBase
{
    /// <summary>
    /// Session ID for correlation
    /// </summary>
    [MessagePack.Key("sessionId")]
    public required SessionId SessionId { get; set; }

    /// <summary>
    /// Confirmation time
    /// </summary>
    [MessagePack.Key("unsubscribedAt")]
    public DateTime UnsubscribedAt { get; set; }

    /// <summary>
    /// Echoes the originating request id; empty when none was supplied.
    /// </summary>
    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    /// <summary>
    /// Carries the same "legacy-replay" default as the subscription confirmation.
    /// </summary>
    [MessagePack.Key("mode")]
    public string Mode { get; set; } = "legacy-replay";

    /// <summary>
    /// Sets the tag and stamps the unsubscribe time in UTC at construction.
    /// </summary>
    public UnsubscriptionConfirmedResponse()
    {
        Type = "unsubscription.confirmed.v1";
        UnsubscribedAt = DateTime.UtcNow;
    }
}
