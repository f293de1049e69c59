namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Manages lifecycle of ACP sessions with CLI instances.
/// Implements process pooling to avoid repeated CLI initialization overhead.
/// </summary>
public interface IACPSessionManager : IAsyncDisposable
{
    /// <summary>
    /// Creates a new ACP session with a pooled CLI instance.
    /// </summary>
    /// <param name="providerName">Provider name (e.g., "GitHubCopilot")</param>
    /// <param name="workingDirectory">Optional working directory. If null, current directory is used.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The created ACP session</returns>
    Task<IACPSession> CreateSessionAsync(
        string providerName,
        string? workingDirectory = null,
        CancellationToken cancellationToken = default,
        string? sessionId = null);

    /// <summary>
    /// Gets an existing session by ID.
    /// </summary>
    /// <param name="sessionId">The session ID (GUID format)</param>
    /// <returns>The session, or null if not found</returns>
    IACPSession? GetSession(string sessionId);

    /// <summary>
    /// Terminates a session and returns its CLI process to the pool.
    /// </summary>
    /// <param name="sessionId">The session ID</param>
    /// <returns>True if session was found and terminated, false otherwise</returns>
    Task<bool> TerminateSessionAsync(string sessionId);

    /// <summary>
    /// Gets all active sessions.
    /// </summary>
    /// <returns>Collection of active sessions</returns>
    IEnumerable<IACPSession> GetActiveSessions();

    /// <summary>
    /// Gets the count of active sessions.
    /// </summary>
    int ActiveSessionCount { get; }
}
