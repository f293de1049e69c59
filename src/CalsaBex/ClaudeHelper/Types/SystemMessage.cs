using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// A "system" line (for example the "init" line with session id, model and tools).
/// </summary>
public class SystemMessage : IMessage
{
    public string Type => "system";

    [JsonPropertyName("subtype")]
    public string? Subtype { get; set; }

    [JsonPropertyName("session_id")]
    public string? SessionId { get; set; }

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    [JsonPropertyName("model")]
    public string? Model { get; set; }

    [JsonPropertyName("cwd")]
    public string? Cwd { get; set; }

    /// <summary>
    /// Every field of the line, including those not modelled above.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, JsonElement> Data { get; set; } = new();

    [JsonIgnore]
    public string? RawJson { get; set; }
}
