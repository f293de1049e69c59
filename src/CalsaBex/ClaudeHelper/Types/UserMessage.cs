using System.Text.Json;
using System.Text.Json.Serialization;
using CalsaBex.ClaudeHelper.Messaging;

namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// Represents a user message sent to the assistant.
/// </summary>
public record UserMessage : IMessage
{
    /// <summary>
    /// Gets the message type identifier.
    /// </summary>
    public string Type => "user";

    /// <summary>
    /// Gets or sets the message response payload.
    /// </summary>
    [JsonPropertyName("message")]
    public MessageResponse? Message { get; set; }

    /// <summary>
    /// Gets or sets the message UUID.
    /// </summary>
    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    /// <summary>
    /// Gets or sets the session identifier.
    /// </summary>
    [JsonPropertyName("session_id")]
    public string? SessionId { get; set; }

    /// <summary>
    /// Gets or sets the parent tool use identifier.
    /// </summary>
    [JsonPropertyName("parent_tool_use_id")]
    public string? ParentToolUseId { get; set; }

    /// <summary>
    /// Gets or sets the tool use result payload.
    /// </summary>
    [JsonPropertyName("tool_use_result")]
    public JsonElement ToolUseResult { get; set; }

    /// <summary>
    /// Gets or sets the raw JSON payload.
    /// </summary>
    [JsonIgnore]
    public string? RawJson { get; set; }
}
