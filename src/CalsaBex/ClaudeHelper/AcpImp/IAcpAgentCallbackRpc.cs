using System.Text.Json;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Server-to-client callback interface for Agent Client Protocol (ACP).
/// These methods are invoked by the ACP CLI to request operations from the client.
/// </summary>
public interface IAcpAgentCallbackRpc
{
    /// <summary>
    /// Asks the user for permission to perform an operation.
    /// </summary>
    /// <param name="sessionId">The ID of the session this request is associated with.</param>
    /// <param name="toolCall">Details about the tool call requiring permission.</param>
    /// <param name="options">Available permission options for the user.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response containing the user's permission decision.</returns>
    Task<RequestPermissionResponse> RequestPermissionAsync(string sessionId, object toolCall, PermissionOption[] options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Handles real-time session updates (streaming notifications).
    /// This is a JSON-RPC notification without a response.
    /// </summary>
    /// <param name="sessionId">The ID of the session sending updates.</param>
    /// <param name="update">The session update content.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that completes when all handlers finish.</returns>
    Task SessionNotificationAsync(string sessionId, SessionUpdate update, CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes content to a text file in the client's file system.
    /// </summary>
    /// <param name="sessionId">The ID of the session this request is associated with.</param>
    /// <param name="path">Absolute path to the file to write.</param>
    /// <param name="content">The text content to write.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response to the write operation.</returns>
    Task<WriteTextFileResponse> WriteTextFileAsync(string sessionId, string path, string content, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads content from a text file in the client's file system.
    /// </summary>
    /// <param name="sessionId">The ID of the session this request is associated with.</param>
    /// <param name="path">Absolute path to the file to read.</param>
    /// <param name="limit">Maximum number of lines to read.</param>
    /// <param name="line">Line number to start reading from (1-based).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response containing the file contents.</returns>
    Task<ReadTextFileResponse> ReadTextFileAsync(string sessionId, string path, uint? limit, uint? line, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new terminal to execute a command.
    /// </summary>
    /// <param name="sessionId">The ID of the session this request is associated with.</param>
    /// <param name="command">The command to execute.</param>
    /// <param name="args">Array of command arguments.</param>
    /// <param name="cwd">The working directory for the command.</param>
    /// <param name="env">Environment variables for the terminal.</param>
    /// <param name="outputByteLimit">Maximum number of output bytes to retain.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response containing the terminal ID.</returns>
    Task<CreateTerminalResponse> CreateTerminalAsync(string sessionId, string command, string[] args, string cwd, EnvVariable[] env, ulong? outputByteLimit, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the current output from a terminal.
    /// </summary>
    /// <param name="sessionId">The ID of the session this request is associated with.</param>
    /// <param name="terminalId">The terminal ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response containing the terminal output and exit status.</returns>
    Task<TerminalOutputResponse> TerminalOutputAsync(string sessionId, string terminalId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Releases a terminal and frees all associated resources.
    /// </summary>
    /// <param name="sessionId">The ID of the session this request is associated with.</param>
    /// <param name="terminalId">The terminal ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response to the release operation.</returns>
    Task<ReleaseTerminalResponse> ReleaseTerminalAsync(string sessionId, string terminalId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Waits for a terminal command to exit.
    /// </summary>
    /// <param name="sessionId">The ID of the session this request is associated with.</param>
    /// <param name="terminalId">The terminal ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response containing the exit status.</returns>
    Task<WaitForTerminalExitResponse> WaitForTerminalExitAsync(string sessionId, string terminalId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Kills a terminal command without releasing it.
    /// </summary>
    /// <param name="sessionId">The ID of the session this request is associated with.</param>
    /// <param name="terminalId">The terminal ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Response to the kill operation.</returns>
    Task<KillTerminalCommandResponse> KillTerminalCommandAsync(string sessionId, string terminalId, CancellationToken cancellationToken = default);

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
    /// Unlike the other callbacks, this takes neither a session ID nor a JSON payload, only a plain
    /// string and a token. The returned Task carries no result, as with SessionNotificationAsync
    /// and ExtNotificationAsync.
    /// </summary>
    Task CommentAsync(string comment, CancellationToken cancellationToken = default);
}
