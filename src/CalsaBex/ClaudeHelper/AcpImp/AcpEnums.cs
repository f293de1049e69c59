/*
 * Three enums exchanged as strings in ACP messages: why a prompt turn stopped, what kind of work a
 * tool call does, and how far that call has got. Each member's wire name is the snake_case string
 * in its attribute, so renaming a C# member leaves the JSON unchanged.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Why a prompt turn ended.
/// </summary>
[JsonConverter(typeof(CustomizableJsonStringEnumConverter<StopReason>))]
public enum StopReason
{
    /// <summary>
    /// First member with value 0, so a StopReason left unset in a message reads as EndTurn.
    /// </summary>
    [JsonStringEnumMemberName("end_turn")]
    EndTurn,

    [JsonStringEnumMemberName("max_tokens")]
    MaxTokens,

    [JsonStringEnumMemberName("max_turn_requests")]
    MaxTurnRequests,

    [JsonStringEnumMemberName("refusal")]
    Refusal,

    [JsonStringEnumMemberName("cancelled")]
    Cancelled
}

/// <summary>
/// The category of a tool call.
/// </summary>
[JsonConverter(typeof(CustomizableJsonStringEnumConverter<ToolKind>))]
public enum ToolKind
{
    [JsonStringEnumMemberName("read")]
    Read,

    [JsonStringEnumMemberName("edit")]
    Edit,

    [JsonStringEnumMemberName("delete")]
    Delete,

    [JsonStringEnumMemberName("move")]
    Move,

    [JsonStringEnumMemberName("search")]
    Search,

    [JsonStringEnumMemberName("execute")]
    Execute,

    [JsonStringEnumMemberName("think")]
    Think,

    [JsonStringEnumMemberName("fetch")]
    Fetch,

    [JsonStringEnumMemberName("switch_mode")]
    SwitchMode,

    /// <summary>
    /// Catch-all for tool calls that fit none of the named kinds.
    /// </summary>
    [JsonStringEnumMemberName("other")]
    Other
}

/// <summary>
/// The progress of a tool call.
/// </summary>
[JsonConverter(typeof(CustomizableJsonStringEnumConverter<ToolCallStatus>))]
public enum ToolCallStatus
{
    [JsonStringEnumMemberName("pending")]
    Pending,

    [JsonStringEnumMemberName("in_progress")]
    InProgress,

    [JsonStringEnumMemberName("completed")]
    Completed,

    [JsonStringEnumMemberName("failed")]
    Failed
}
