using System.Text.Json;

namespace TallaTia.Libs.Core.Tools;

/// <summary>
/// A provider-neutral view of one tool call: what ran (<see cref="Kind"/> is one of <see cref="ToolKinds"/>), with
/// what input, its lifecycle status ("running", "completed", "failed") and its result or error.
/// </summary>
public sealed class ToolCallEnvelope
{
    public string Id { get; set; } = string.Empty;

    public string RawName { get; set; } = string.Empty;

    public string Kind { get; set; } = ToolKinds.Other;

    /// <summary>The MCP server, for <see cref="ToolKinds.Mcp"/> calls only.</summary>
    public string? Server { get; set; }

    public ToolCallInput? Input { get; set; }

    public string Status { get; set; } = string.Empty;

    public ToolCallResult? Result { get; set; }

    public ToolCallError? Error { get; set; }

    public ToolCallGroup? Group { get; set; }

    public ToolCallTimestamps? Timestamps { get; set; }
}

public sealed class ToolCallInput
{
    /// <summary>The arguments as the provider sent them.</summary>
    public string? Raw { get; set; }

    /// <summary>The well-known arguments lifted out of <see cref="Raw"/>, when it is a JSON object.</summary>
    public ToolCallInputFields? Fields { get; set; }
}

public sealed class ToolCallInputFields
{
    public string? Path { get; set; }

    public string? Command { get; set; }

    public string? Pattern { get; set; }

    public string? OldText { get; set; }

    public string? NewText { get; set; }

    /// <summary>The arguments not lifted into a named field.</summary>
    public Dictionary<string, JsonElement>? Extra { get; set; }
}

public sealed class ToolCallResult
{
    public string? Text { get; set; }

    public ToolCallStructuredResult? Structured { get; set; }

    /// <summary>Images as data URLs.</summary>
    public List<string>? Images { get; set; }

    /// <summary>Whether the stored result was cut short; <see cref="OriginalLength"/> is the length before.</summary>
    public bool Truncated { get; set; }

    public int OriginalLength { get; set; }
}

public sealed class ToolCallStructuredResult
{
    public int? ExitCode { get; set; }

    public string? Stdout { get; set; }

    public string? Stderr { get; set; }

    public Dictionary<string, JsonElement>? Extra { get; set; }
}

public sealed class ToolCallError
{
    public string Message { get; set; } = string.Empty;

    public string Summary { get; set; } = string.Empty;
}

/// <summary>Places a call in a group of calls made together, at <see cref="Index"/>.</summary>
public sealed class ToolCallGroup
{
    public string Id { get; set; } = string.Empty;

    public int Index { get; set; }
}

public sealed class ToolCallTimestamps
{
    public DateTime? Start { get; set; }

    public DateTime? End { get; set; }
}
