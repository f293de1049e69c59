using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Mobile -> server result callback for a remote-input slash command. The
/// request carries the SignalR invocation envelope's <c>id</c> as
/// <c>CorrelationId</c> so the server can resolve the awaiting RPC.
/// </summary>
[MessagePackObject]
public sealed class RemoteVoiceInputCommandResultRequest : SignalRReqBase
{
    public RemoteVoiceInputCommandResultRequest()
    {
        // Routing discriminator for the result callback; must match the name the mobile client
        // sends.
        CommandType = "report.remote.voice.input.command.result.v1";
    }

    [Key("commandId")]
    public string CommandId { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to "succeeded", so a payload that omits status reads as a success.
    /// </summary>
    [Key("status")]
    public string Status { get; set; } = "succeeded";

    [Key("message")]
    public string? Message { get; set; }

    [Key("errorCode")]
    public string? ErrorCode { get; set; }
}
