using MessagePack;

namespace CalsaBex.Models;

/// <summary>
/// Base of every client-to-server request sent over the hub. CommandType is the routing
/// discriminator, fixed by each subclass constructor.
/// </summary>
[MessagePackObject]
public abstract class SignalRReqBase
{
    [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false)]
    [MessagePack.Key("commandType")]
    public string CommandType { get; protected set; } = string.Empty;

    /// <summary>
    /// The client's id for this request, echoed in the reply; empty when none was supplied.
    /// </summary>
    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;
}
