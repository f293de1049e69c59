using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Wire DTO carrying one command's descriptor on the client -> server
/// <c>report.remote.voice.input.descriptors.v1</c> request. Intentionally
/// kept separate from <see cref="RemoteVoiceInputCommandDescriptorDto"/>:
/// that DTO is the server -> mobile shape and inherits SignalR envelope
/// fields (Target, SentAt, ProtocolVersion, DeviceId), which we don't want
/// on the client -> server diff payload.
/// </summary>
[MessagePackObject]
public sealed class RemoteVoiceInputCommandDescriptorRequest
{
    [Key("commandId")]
    public string CommandId { get; set; } = string.Empty;

    [Key("label")]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a descriptor without this key is treated as enabled.
    /// </summary>
    [Key("enabled")]
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Only meaningful when Enabled is false; null otherwise.
    /// </summary>
    [Key("disabledReason")]
    public string? DisabledReason { get; set; }

    /// <summary>
    /// Defaults to "primary" when the client omits a style.
    /// </summary>
    [Key("style")]
    public string Style { get; set; } = "primary";
}
