/*
 * Models an "assistant" message read from JSON. The message body, uuid, session ID and parent
 * tool-use ID map to snake_case property names, while RawJson is kept out of serialization.
 */
using System.Text.Json.Serialization;
using CalsaBex.ClaudeHelper.Messaging;

namespace CalsaBex.ClaudeHelper.Types;

public class AssistantMessage : IMessage
{
    public string Type => "assistant";

    [JsonPropertyName("message")]
    public MessageResponse? Message { get; set; }

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    [JsonPropertyName("session_id")]
    public string? SessionId { get; set; }

    [JsonPropertyName("parent_tool_use_id")]
    public string? ParentToolUseId { get; set; }

    [JsonIgnore]
    public string? RawJson { get; set; }
}
