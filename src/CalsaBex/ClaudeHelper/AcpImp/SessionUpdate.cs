/*
 * Models the "session/update" notification: a session id plus one update whose "sessionUpdate"
 * string picks the record type. SessionUpdateJsonConverter maps each known kind to its derived
 * record and reads the JSON as that type. Any other or missing kind becomes a plain SessionUpdate
 * holding just the kind name, so its other fields are dropped instead of failing the read. Each
 * derived record defaults UpdateType to its own kind, so one built in code already carries the
 * right discriminator.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Notification the agent sends while a prompt turn runs ("session/update").
/// </summary>
public record SessionNotification
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    /// <summary>
    /// Read through SessionUpdateJsonConverter, so this holds the derived record that matches the
    /// kind.
    /// </summary>
    [JsonPropertyName("update")]
    public required SessionUpdate Update { get; init; }
}

/// <summary>
/// One session update, told apart by its "sessionUpdate" kind. Kinds this client does not model
/// stay as the base record with their kind name.
/// </summary>
[JsonConverter(typeof(SessionUpdateJsonConverter))]
public record SessionUpdate
{
    /// <summary>
    /// Virtual so each derived record can default it to its own kind. On the base record it stays
    /// empty unless the converter fills in an unknown kind.
    /// </summary>
    [JsonPropertyName("sessionUpdate")]
    public virtual string UpdateType { get; init; } = string.Empty;
}

public record UserMessageChunkSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string UpdateType { get; init; } = "user_message_chunk";

    [JsonPropertyName("content")]
    public ContentBlock? Content { get; init; }
}

public record AgentMessageChunkSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string UpdateType { get; init; } = "agent_message_chunk";

    [JsonPropertyName("content")]
    public ContentBlock? Content { get; init; }
}

public record AgentThoughtChunkSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string UpdateType { get; init; } = "agent_thought_chunk";

    [JsonPropertyName("content")]
    public ContentBlock? Content { get; init; }
}

public record ToolCallSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string UpdateType { get; init; } = "tool_call";

    [JsonPropertyName("toolCallId")]
    public string ToolCallId { get; init; } = string.Empty;

    [JsonPropertyName("title")]
    public string? Title { get; init; }

    /// <summary>
    /// Nullable enums, so a tool call that does not state its kind or status keeps null rather than
    /// falling back to Read or Pending.
    /// </summary>
    [JsonPropertyName("kind")]
    public ToolKind? Kind { get; init; }

    [JsonPropertyName("status")]
    public ToolCallStatus? Status { get; init; }

    [JsonPropertyName("rawInput")]
    public JsonElement? RawInput { get; init; }

    [JsonPropertyName("content")]
    public ToolCallContent[]? Content { get; init; }
}

public record ToolCallUpdateSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string UpdateType { get; init; } = "tool_call_update";

    [JsonPropertyName("toolCallId")]
    public string ToolCallId { get; init; } = string.Empty;

    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("kind")]
    public ToolKind? Kind { get; init; }

    [JsonPropertyName("status")]
    public ToolCallStatus? Status { get; init; }

    [JsonPropertyName("rawInput")]
    public JsonElement? RawInput { get; init; }

    /// <summary>
    /// Beyond the fields of a tool_call, an update can carry the tool's raw output. Every field
    /// except the id is nullable or defaults to empty.
    /// </summary>
    [JsonPropertyName("rawOutput")]
    public JsonElement? RawOutput { get; init; }

    [JsonPropertyName("content")]
    public ToolCallContent[]? Content { get; init; }
}

/// <summary>
/// Raised locally when session/prompt returns, so readers of the update stream see the turn end.
/// </summary>
public record PromptCompletedSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string UpdateType { get; init; } = "prompt_completed";

    /// <summary>
    /// Uses the same StopReason as PromptResponse, so the end of a turn can be passed down the
    /// update stream together with its reason.
    /// </summary>
    [JsonPropertyName("stopReason")]
    public StopReason StopReason { get; init; }
}

/// <summary>
/// Hermes streams its output as "prompt_update" items whose own "kind" says what they carry
/// (text, reasoning, tool progress).
/// </summary>
public record HermesPromptUpdateSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string UpdateType { get; init; } = "prompt_update";

    [JsonPropertyName("kind")]
    public string Kind { get; init; } = string.Empty;

    [JsonPropertyName("text")]
    public string? Text { get; init; }

    /// <summary>
    /// Content stays raw JSON and Status a plain string, since what they hold depends on Kind.
    /// </summary>
    [JsonPropertyName("content")]
    public JsonElement? Content { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("toolCallId")]
    public string? ToolCallId { get; init; }

    [JsonPropertyName("status")]
    public string? Status { get; init; }
}

internal sealed class SessionUpdateJsonConverter : AcpDiscriminatedJsonConverter<SessionUpdate>
{
    protected override string DiscriminatorPropertyName => "sessionUpdate";

    /// <summary>
    /// Matching is exact and case-sensitive, so "Tool_Call" falls to the null arm and is handled as
    /// an unknown kind.
    /// </summary>
    protected override Type? ResolveType(string? discriminator) => discriminator switch
    {
        "user_message_chunk" => typeof(UserMessageChunkSessionUpdate),
        "agent_message_chunk" => typeof(AgentMessageChunkSessionUpdate),
        "agent_thought_chunk" => typeof(AgentThoughtChunkSessionUpdate),
        "tool_call" => typeof(ToolCallSessionUpdate),
        "tool_call_update" => typeof(ToolCallUpdateSessionUpdate),
        "prompt_completed" => typeof(PromptCompletedSessionUpdate),
        "prompt_update" => typeof(HermesPromptUpdateSessionUpdate),
        _ => null
    };

    /// <summary>
    /// A missing or non-string discriminator arrives as null and gives UpdateType "". An unknown
    /// one such as "some_new_kind" gives a SessionUpdate whose UpdateType is "some_new_kind" and
    /// nothing else.
    /// </summary>
    protected override SessionUpdate CreateUnknown(string? discriminator) => new() { UpdateType = discriminator ?? string.Empty };
}
