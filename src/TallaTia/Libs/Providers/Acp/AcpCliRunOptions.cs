namespace TallaTia.Libs.Providers.Acp;

/// <summary>
/// What every ACP tool run needs: the tool to start, where, with which model, and the agent
/// session to resume when one is known.
/// </summary>
public abstract record AcpCliRunOptions
{
    public required string ExecutablePath { get; init; }

    public string? WorkingDirectory { get; init; }

    public string? Model { get; init; }

    /// <summary>
    /// Agent session to load; a new session is opened when this is empty or loading fails.
    /// </summary>
    public string? SessionId { get; init; }

    /// <summary>
    /// How long the tool may take to answer "initialize".
    /// </summary>
    public TimeSpan? StartupTimeout { get; init; }

    public IReadOnlyDictionary<string, string> EnvironmentVariables { get; init; } = new Dictionary<string, string>();

    public IReadOnlyList<string> ExtraArguments { get; init; } = [];

    public string? AuthenticationMethod { get; init; }

    public string? AuthenticationToken { get; init; }

    public IReadOnlyDictionary<string, string>? AuthenticationInfo { get; init; }

    /// <summary>
    /// An extension method the tool wants called once the session is open, with
    /// <see cref="BootstrapParameters"/> and the session id.
    /// </summary>
    public string? BootstrapMethod { get; init; }

    public IReadOnlyDictionary<string, string>? BootstrapParameters { get; init; }
}
