using System.Text.Json;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Interface for calling ACP agent methods from client to agent.
/// </summary>
public interface IAcpAgentClient
{
    /// <summary>
    /// Establishes the connection with a client and negotiates protocol capabilities.
    /// </summary>
    /// <param name="request">The initialization request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response containing the negotiated protocol version and agent capabilities.</returns>
    Task<InitializeResponse> InitializeAsync(InitializeRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Authenticates the client using the specified authentication method.
    /// </summary>
    /// <param name="request">The authentication request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response to the authentication attempt.</returns>
    Task<AuthenticateResponse> AuthenticateAsync(AuthenticateRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new session for interaction with the agent.
    /// </summary>
    /// <param name="request">The new session request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response containing the new session ID.</returns>
    Task<NewSessionResponse> NewSessionAsync(NewSessionRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes a user prompt within a session.
    /// </summary>
    /// <param name="request">The prompt request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response indicating why the prompt turn ended.</returns>
    Task<PromptResponse> PromptAsync(PromptRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cancels ongoing operations for a session.
    /// This is a JSON-RPC notification without a response.
    /// </summary>
    /// <param name="notification">The cancel notification.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that represents the send operation.</returns>
    Task CancelAsync(CancelNotification notification, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads an existing session to resume a previous conversation.
    /// </summary>
    /// <param name="request">The load session request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response containing session configuration and state.</returns>
    Task<LoadSessionResponse> LoadSessionAsync(LoadSessionRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the current mode for a session.
    /// </summary>
    /// <param name="request">The set session mode request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response to the set mode request.</returns>
    Task<SetSessionModeResponse> SetSessionModeAsync(SetSessionModeRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Selects the active model for a session.
    /// </summary>
    /// <param name="request">The set session model request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response to the set model request.</returns>
    Task<SetSessionModelResponse> SetSessionModelAsync(SetSessionModelRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Handles extension method calls for custom ACP extensions.
    /// </summary>
    /// <param name="method">The method name (will have underscore prefix in actual RPC call).</param>
    /// <param name="request">The request payload.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response payload for the extension method.</returns>
    Task<JsonElement> ExtMethodAsync(string method, JsonElement request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Handles extension notifications for custom ACP extensions.
    /// This is a JSON-RPC notification without a response.
    /// </summary>
    /// <param name="method">The notification method name (will have underscore prefix in actual RPC call).</param>
    /// <param name="notification">The notification payload.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that completes when all handlers finish.</returns>
    Task ExtNotificationAsync(string method, JsonElement notification, CancellationToken cancellationToken = default);

    /// <summary>
    /// Registers an agent callback instance to handle callback requests from the daemon.
    /// </summary>
    /// <param name="callback">The callback instance that implements IAcpAgentCallback.</param>
    void RegisterCallback(IAcpAgentCallback callback);
}
