/*
 * Declares the JSON shapes for the requests an ACP agent sends to this client and the replies sent
 * back: permission prompts, text file reads and terminal control. Each property carries its
 * camelCase wire name. Properties marked required must be present when System.Text.Json reads the
 * message, or deserialization throws; the others keep their initializers when absent.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

public record PermissionOption
{
    /// <summary>
    /// Defaults to empty rather than null, so a message without optionId still yields a string.
    /// </summary>
    [JsonPropertyName("optionId")]
    public string OptionId { get; init; } = string.Empty;

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("kind")]
    public PermissionOptionKind Kind { get; init; }
}

public record RequestPermissionRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    /// <summary>
    /// Typed as object, so the tool call details come back from System.Text.Json as a JsonElement
    /// rather than as a modelled record.
    /// </summary>
    [JsonPropertyName("toolCall")]
    public object? ToolCall { get; init; }

    /// <summary>
    /// An absent options list reads as an empty array, so callers can loop over it without a null
    /// check when the property is missing.
    /// </summary>
    [JsonPropertyName("options")]
    public PermissionOption[] Options { get; init; } = [];
}

/// <summary>
/// The user's answer to a permission request: an option picked, or the request cancelled.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "outcome")]
[JsonDerivedType(typeof(SelectedRequestPermissionOutcome), "selected")]
[JsonDerivedType(typeof(CancelledRequestPermissionOutcome), "cancelled")]
public abstract record RequestPermissionOutcome;

/// <summary>
/// With the polymorphic attributes on the base, this writes as
/// {"outcome":"selected","optionId":"..."}. Inside RequestPermissionResponse the whole reply
/// becomes {"outcome":{"outcome":"selected","optionId":"..."}}.
/// </summary>
public record SelectedRequestPermissionOutcome : RequestPermissionOutcome
{
    [JsonPropertyName("optionId")]
    public required string OptionId { get; init; }
}

/// <summary>
/// Carries only the discriminator, so it writes as {"outcome":"cancelled"}.
/// </summary>
public record CancelledRequestPermissionOutcome : RequestPermissionOutcome;

public record RequestPermissionResponse
{
    [JsonPropertyName("outcome")]
    public required RequestPermissionOutcome Outcome { get; init; }
}

public record ReadTextFileRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("path")]
    public required string Path { get; init; }

    /// <summary>
    /// Both values are unsigned, so a negative line or limit cannot be represented. Null means the
    /// request gave no value.
    /// </summary>
    [JsonPropertyName("limit")]
    public uint? Limit { get; init; }

    [JsonPropertyName("line")]
    public uint? Line { get; init; }
}

public record ReadTextFileResponse
{
    [JsonPropertyName("content")]
    public required string Content { get; init; }
}

public record EnvVariable
{
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("value")]
    public required string Value { get; init; }
}

public record CreateTerminalRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("command")]
    public required string Command { get; init; }

    [JsonPropertyName("args")]
    public string[] Args { get; init; } = [];

    [JsonPropertyName("cwd")]
    public string? Cwd { get; init; }

    /// <summary>
    /// Environment entries as name/value pairs. Like Args, this defaults to an empty array.
    /// </summary>
    [JsonPropertyName("env")]
    public EnvVariable[] Env { get; init; } = [];

    /// <summary>
    /// Unsigned 64-bit and nullable; it is null when the request gives no limit.
    /// </summary>
    [JsonPropertyName("outputByteLimit")]
    public ulong? OutputByteLimit { get; init; }
}

public record CreateTerminalResponse
{
    [JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}

public record TerminalOutputRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}

/// <summary>
/// Either member can be null, so a result may report an exit code, a signal name, or neither.
/// </summary>
public record TerminalExitStatus
{
    [JsonPropertyName("exitCode")]
    public uint? ExitCode { get; init; }

    [JsonPropertyName("signal")]
    public string? Signal { get; init; }
}

public record TerminalOutputResponse
{
    [JsonPropertyName("output")]
    public required string Output { get; init; }

    [JsonPropertyName("truncated")]
    public bool Truncated { get; init; }

    /// <summary>
    /// The exit status is nested here, while WaitForTerminalExitResponse carries exitCode and
    /// signal at its top level.
    /// </summary>
    [JsonPropertyName("exitStatus")]
    public TerminalExitStatus? ExitStatus { get; init; }
}

public record ReleaseTerminalRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}

public record ReleaseTerminalResponse
{
    /// <summary>
    /// Only the raw "_meta" object is kept; the reply has no other modelled fields.
    /// </summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }
}

public record WaitForTerminalExitRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}

public record WaitForTerminalExitResponse
{
    [JsonPropertyName("exitCode")]
    public uint? ExitCode { get; init; }

    [JsonPropertyName("signal")]
    public string? Signal { get; init; }
}

public record KillTerminalCommandRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}

public record KillTerminalCommandResponse
{
    /// <summary>
    /// As with ReleaseTerminalResponse, only the raw "_meta" object is kept.
    /// </summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }
}
