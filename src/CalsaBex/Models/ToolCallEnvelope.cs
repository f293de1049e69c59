using System.Text.Json;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Provider-neutral view of one tool call, projected from its tool_use and tool_result blocks:
/// identity (raw name, kind, MCP server), input, lifecycle status ("running", "completed",
/// "failed"), result or error, the group it belongs to and its event time.
/// </summary>
[MessagePackObject]
public sealed class ToolCallEnvelope
{
    [Key("id")] public string Id { get; set; } = string.Empty;
    [Key("rawName")] public string RawName { get; set; } = string.Empty;
    [Key("kind")] public string Kind { get; set; } = "other";
    [Key("server")] public string? Server { get; set; }
    [Key("input")] public ToolCallInput? Input { get; set; }
    [Key("status")] public string Status { get; set; } = string.Empty;
    [Key("result")] public ToolCallResult? Result { get; set; }
    [Key("error")] public ToolCallError? Error { get; set; }
    [Key("group")] public ToolCallGroup? Group { get; set; }
    [Key("timestamps")] public ToolCallTimestamps? Timestamps { get; set; }
}

/// <summary>
/// The raw parameter JSON and, when it is an object, its canonical fields.
/// </summary>
[MessagePackObject]
public sealed class ToolCallInput
{
    [Key("raw")] public string? Raw { get; set; }
    [Key("fields")] public ToolCallInputFields? Fields { get; set; }
}

/// <summary>
/// Canonical input fields; every parameter not taken by one of them stays in Extra.
/// </summary>
[MessagePackObject]
public sealed class ToolCallInputFields
{
    [Key("path")] public string? Path { get; set; }
    [Key("command")] public string? Command { get; set; }
    [Key("pattern")] public string? Pattern { get; set; }
    [Key("oldText")] public string? OldText { get; set; }
    [Key("newText")] public string? NewText { get; set; }
    [Key("extra")] public Dictionary<string, JsonElement>? Extra { get; set; }
}

[MessagePackObject]
public sealed class ToolCallResult
{
    [Key("text")] public string? Text { get; set; }
    [Key("structured")] public ToolCallStructuredResult? Structured { get; set; }
    [Key("images")] public List<string>? Images { get; set; }
    [Key("truncated")] public bool Truncated { get; set; }
    [Key("originalLength")] public int OriginalLength { get; set; }
}

/// <summary>
/// A process-style result: exit code and output streams, with any other members in Extra.
/// </summary>
[MessagePackObject]
public sealed class ToolCallStructuredResult
{
    [Key("exitCode")] public int? ExitCode { get; set; }
    [Key("stdout")] public string? Stdout { get; set; }
    [Key("stderr")] public string? Stderr { get; set; }
    [Key("extra")] public Dictionary<string, JsonElement>? Extra { get; set; }
}

[MessagePackObject]
public sealed class ToolCallError
{
    [Key("message")] public string Message { get; set; } = string.Empty;
    [Key("summary")] public string Summary { get; set; } = string.Empty;
}

[MessagePackObject]
public sealed class ToolCallGroup
{
    [Key("id")] public string Id { get; set; } = string.Empty;
    [Key("index")] public int Index { get; set; }
}

[MessagePackObject]
public sealed class ToolCallTimestamps
{
    [Key("start")] public DateTime? Start { get; set; }
    [Key("end")] public DateTime? End { get; set; }
}
