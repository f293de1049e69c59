namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Defines a transport layer for ACP communication.
/// </summary>
public interface IAcpTransport : IAsyncDisposable
{
    /// <summary>
    /// Gets whether the transport is connected.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Gets whether the connection needs to be authenticated before use.
    /// </summary>
    bool NeedsAuth { get; }

    /// <summary>
    /// Establish connection to the ACP CLI (ASYNCHRONOUSLY)
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A task that completes when the connection is established</returns>
    Task ConnectAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Send JSON-RPC message (ASYNCHRONOUSLY)
    /// </summary>
    /// <param name="json">The JSON message to send</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A task that completes when the message is sent</returns>
    Task SendMessageAsync(string json, CancellationToken cancellationToken = default);

    /// <summary>
    /// Receive JSON-RPC messages (ASYNCHRONOUSLY)
    /// Returns an async enumerable for processing messages as they arrive
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>An async enumerable of received JSON messages</returns>
    IAsyncEnumerable<string> ReceiveMessagesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Disconnect from the CLI (ASYNCHRONOUSLY)
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A task that completes when disconnection is done</returns>
    Task DisconnectAsync(CancellationToken cancellationToken = default);
}
