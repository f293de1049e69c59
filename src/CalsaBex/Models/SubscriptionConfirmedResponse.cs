namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO (Subscription confirmation response)
/// </summary>
[MessagePack.MessagePackObject]
public class SubscriptionConfirmedResponse : SignalRDtoBase
{
    /// <summary>
    /// Session ID for correlation
    /// </summary>
    [MessagePack.Key("sessionId")]
    public required SessionId SessionId { get; set; }

    /// <summary>
    /// Confirmation time
    /// </summary>
    [MessagePack.Key("subscribedAt")]
    public DateTime SubscribedAt { get; set; }

    /// <summary>
    /// Total number of messages received for this subscription
    /// </summary>
    [MessagePack.Key("messageCount")]
    public int MessageCount { get; set; }

    /// <summary>
    /// Echoes the request that caused this confirmation; empty when none was supplied.
    /// </summary>
    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to "legacy-replay" when the server does not set a subscription mode.
    /// </summary>
    [MessagePack.Key("mode")]
    public string Mode { get; set; } = "legacy-replay";

    /// <summary>
    /// False until the server marks history replay as finished.
    /// </summary>
    [MessagePack.Key("historyReplayCompleted")]
    public bool HistoryReplayCompleted { get; set; }

    [MessagePack.Key("historyMessageCount")]
    public int HistoryMessageCount { get; set; }

    /// <summary>
    /// Defaults to "signalr-replay", which describes how history is delivered.
    /// </summary>
    [MessagePack.Key("historyTransport")]
    public string HistoryTransport { get; set; } = "signalr-replay";

    /// <summary>
    /// Defaults to "active" unless the server reports another state.
    /// </summary>
    [MessagePack.Key("accessState")]
    public string AccessState { get; set; } = "active";

    /// <summary>
    /// Tag must match the JSON discriminator for this class.
    /// </summary>
    public SubscriptionConfirmedResponse()
    {
        Type = "subscription.confirmed.v1";
    }
}
