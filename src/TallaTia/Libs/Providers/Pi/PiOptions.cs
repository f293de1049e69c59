namespace TallaTia.Libs.Providers.Pi;

/// <summary>
/// Options of one pi run in RPC mode ("pi --mode rpc").
/// </summary>
public sealed record PiOptions
{
    public required string ExecutablePath { get; init; }

    public string? WorkingDirectory { get; init; }

    /// <summary>Model provider pi routes through ("--provider").</summary>
    public string? Provider { get; init; }

    public string? Model { get; init; }

    /// <summary>Thinking level ("--thinking").</summary>
    public string? Thinking { get; init; }

    /// <summary>Where pi keeps its session files ("--session-dir").</summary>
    public string? SessionDirectory { get; init; }

    /// <summary>Run without a session file ("--no-session").</summary>
    public bool NoSession { get; init; }

    public bool DisableAllTools { get; init; }

    public bool DisableBuiltinTools { get; init; }

    /// <summary>Session to resume ("--session").</summary>
    public string? SessionId { get; init; }

    public IReadOnlyDictionary<string, string> EnvironmentVariables { get; init; } = new Dictionary<string, string>();

    public IReadOnlyList<string> ExtraArguments { get; init; } = [];

    /// <summary>Images sent with the prompt.</summary>
    public IReadOnlyList<PiImageAttachment> Images { get; init; } = [];

    /// <summary>
    /// Answers pi's questions to the user (extension_ui_request); without it a question is
    /// cancelled.
    /// </summary>
    public Func<PiUserInputRequest, CancellationToken, Task<PiUserInputResponse?>>? UserInputHandler { get; init; }

    /// <summary>Handle through which a caller steers the run while it goes.</summary>
    public PiRunSteering? Steering { get; init; }
}

/// <summary>
/// One image that travels with the prompt, as pi's image content (base64 data and MIME type).
/// </summary>
public sealed record PiImageAttachment(string MediaType, ReadOnlyMemory<byte> Data)
{
    private static readonly string[] SupportedMediaTypes = ["image/png", "image/jpeg", "image/gif", "image/webp"];

    public static bool IsSupportedMediaType(string? mediaType)
        => mediaType is not null && SupportedMediaTypes.Contains(mediaType.Trim().ToLowerInvariant());
}
