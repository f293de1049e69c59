namespace TallaTia.Libs.Providers.ClaudeCode;

/// <summary>
/// Options of one Claude Code run in print mode with stream-json input and output.
/// </summary>
public sealed record ClaudeCodeOptions
{
    public string ExecutablePath { get; init; } = ClaudeCodeProvider.DefaultExecutable;

    public string? WorkingDirectory { get; init; }

    public string? Model { get; init; }

    /// <summary>
    /// Claude session to resume ("--resume").
    /// </summary>
    public string? SessionId { get; init; }

    public string? AppendSystemPrompt { get; init; }

    /// <summary>
    /// Value of "--permission-mode" (default, acceptEdits, plan, bypassPermissions); left off
    /// when empty.
    /// </summary>
    public string? PermissionMode { get; init; }

    public IReadOnlyList<string> AllowedTools { get; init; } = [];

    public IReadOnlyList<string> DisallowedTools { get; init; } = [];

    public int? MaxTurns { get; init; }

    public IReadOnlyDictionary<string, string> EnvironmentVariables { get; init; } = new Dictionary<string, string>();

    public IReadOnlyList<string> ExtraArguments { get; init; } = [];

    /// <summary>
    /// Answers the questions Claude asks the user (its AskUserQuestion tool). When set, tool
    /// permission prompts come to this client over stdio.
    /// </summary>
    public Func<ClaudeUserInputRequest, CancellationToken, Task<ClaudeUserInputResponse>>? UserInputHandler { get; init; }

    /// <summary>
    /// Lets the caller add user messages while the run is going.
    /// </summary>
    public ClaudeRunSteering? Steering { get; init; }
}
