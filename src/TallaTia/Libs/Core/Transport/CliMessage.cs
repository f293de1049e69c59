using System.Text.Json;

namespace TallaTia.Libs.Core.Transport;

/// <summary>
/// One message a coding-agent CLI produced, as the provider library hands it on: its kind
/// (for Claude the stream-json "type", for ACP tools the normalized event name such as
/// "assistant" or "terminal.completed") and its JSON payload.
/// </summary>
public sealed record CliMessage(string Type, JsonElement Content)
{
    public DateTimeOffset ReceivedAt { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Builds a message from an object payload; the payload is serialized once and kept as a
    /// detached element.
    /// </summary>
    public static CliMessage Create(string type, object payload)
        => new(type, JsonSerializer.SerializeToElement(payload));
}
