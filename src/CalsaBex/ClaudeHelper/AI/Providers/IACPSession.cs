using CalsaBex.ClaudeHelper.AcpImp;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Represents an ACP session with CLI instance.
/// </summary>
public interface IACPSession : IAsyncDisposable
{
    /// <summary>
    /// Gets the session ID.
    /// </summary>
    string SessionId { get; }

    /// <summary>
    /// Gets the CLI internal port.
    /// </summary>
    int Port { get; }

    /// <summary>
    /// Gets the working directory.
    /// </summary>
    string WorkingDirectory { get; }

    /// <summary>
    /// Gets the creation time.
    /// </summary>
    DateTime CreatedAt { get; }

    /// <summary>
    /// Gets whether the session is active.
    /// </summary>
    bool IsActive { get; }

    /// <summary>
    /// Model and mode state are nullable; check for null before reading either one.
    /// </summary>
    SessionModelState? ModelState { get; }

    SessionModeState? ModeState { get; }

    /// <summary>
    /// Model and mode are applied through separate calls. Each call takes a raw string ID and a
    /// cancellation token.
    /// </summary>
    Task EnsureSessionModelAsync(string modelId, CancellationToken cancellationToken = default);

    Task EnsureSessionModeAsync(string modeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a prompt to the ACP agent and returns the raw response.
    /// </summary>
    /// <param name="prompt">The text prompt to send.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that resolves to the ACP PromptResponse.</returns>
    Task<PromptResponse> SendPromptAsync(string prompt, CancellationToken cancellationToken = default);

    /// <summary>
    /// Receives session updates and notifications from the ACP agent.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>An async enumerable of ACP session notifications.</returns>
    IAsyncEnumerable<SessionNotification> ReceiveUpdatesAsync(CancellationToken cancellationToken = default);
}
