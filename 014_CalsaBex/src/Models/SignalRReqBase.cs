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
}
