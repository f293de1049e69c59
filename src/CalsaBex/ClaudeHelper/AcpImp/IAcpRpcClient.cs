using CalsaBex.ClaudeHelper.AcpImp;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Base interface for ACP JSON-RPC communication.
/// </summary>
public interface IAcpRpcClient : IAsyncDisposable
{
    /// <summary>
    /// Starts listening for incoming JSON-RPC messages from the transport.
    /// </summary>
    void StartListening();

    /// <summary>
    /// Invokes a remote JSON-RPC method without expecting a return value.
    /// </summary>
    /// <param name="method">The JSON-RPC method name</param>
    /// <param name="parameter">Optional parameter payload</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A task that completes when the invocation finishes</returns>
    Task InvokeAsync(string method, object? parameter = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a JSON-RPC notification, which the remote side does not answer.
    /// </summary>
    /// <param name="method">The JSON-RPC method name</param>
    /// <param name="parameter">Optional parameter payload</param>
    /// <returns>A task that completes when the notification is written</returns>
    Task NotifyAsync(string method, object? parameter = null);

    /// <summary>
    /// Invokes a remote JSON-RPC method and waits for a response.
    /// </summary>
    /// <typeparam name="T">The expected return type</typeparam>
    /// <param name="method">The JSON-RPC method name</param>
    /// <param name="parameter">Optional parameter payload</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The response from the JSON-RPC call</returns>
    Task<T?> InvokeAsync<T>(string method, object? parameter = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Registers an agent callback instance to handle callback requests from the daemon.
    /// </summary>
    /// <param name="callback">The callback instance that implements IAcpAgentCallback.</param>
    void RegisterAgentCallback(IAcpAgentCallback callback);
}
