using StreamJsonRpc;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// JSON-RPC 2.0 client for ACP transport layer based on StreamJsonRpc
/// </summary>
/// <remarks>
/// <para>
/// This client uses StreamJsonRpc to provide JSON-RPC 2.0 communication over ACP transports.
/// The underlying transport implementations (<see cref="StdioTransport"/>) handle async I/O.
/// </para>
/// <para>
/// <strong>Thread Safety:</strong> All public methods are thread-safe as StreamJsonRpc is thread-safe.
/// </para>
/// <para>
/// <strong>Resource Management:</strong> Implements <see cref="IAsyncDisposable"/> for proper async cleanup.
/// Always dispose using <c>await using</c> or explicit disposal.
/// </para>
/// </remarks>
public sealed class AcpRpcClient : IAcpRpcClient
{
    private readonly JsonRpc _rpc;
    private readonly IAcpTransport _transport;
    private readonly CancellationTokenSource _cts;
    private int _isDisposed;

    /// <inheritdoc />
    public bool IsDisposed => _isDisposed != 0;

    /// <summary>
    /// Creates a new JSON-RPC client with the specified ACP transport
    /// </summary>
    /// <param name="transport">The ACP transport to use for communication</param>
    /// <param name="formatter">The JSON-RPC message formatter. If null, uses a default SystemTextJsonFormatter</param>
    public AcpRpcClient(IAcpTransport transport, IJsonRpcMessageFormatter? formatter = null)
    {
        _cts = new CancellationTokenSource();
        // The token source is created before the null check, so a null transport throws after it
        // has already been allocated.
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));

        // Fall back to the default System.Text.Json formatter
        var effectiveFormatter = formatter ?? new SystemTextJsonFormatter();

        // Create message handler from transport with fault tolerance
        var handler = new AcpTransportMessageHandler(transport, effectiveFormatter);

        // Create JSON-RPC instance
        // Callers such as the Hermes adapter register the callback only after the session is
        // open, so targets may be added while listening.
        _rpc = new JsonRpc(handler) { AllowModificationWhileListening = true };
    }

    /// <inheritdoc />
    public void StartListening()
    {
        ThrowIfDisposed();
        // Incoming messages are read only after this call, so callbacks should be registered first
        // to avoid missing early agent notifications.
        _rpc.StartListening();
    }

    /// <inheritdoc />
    public Task InvokeAsync(string method, object? parameter = null, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        // Parameters are sent as a single named-parameter object, which matches how ACP requests
        // carry their fields.
        return _rpc.InvokeWithParameterObjectAsync(method, parameter, cancellationToken);
    }

    /// <inheritdoc />
    public Task NotifyAsync(string method, object? parameter = null)
    {
        ThrowIfDisposed();
        return _rpc.NotifyWithParameterObjectAsync(method, parameter);
    }

    /// <inheritdoc />
    public async Task<T> InvokeAsync<T>(string method, object? parameter = null, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        var result = await _rpc.InvokeWithParameterObjectAsync<T>(method, parameter, cancellationToken);
        // The agent's notifications that came before this answer wait their turn on the JSON-RPC
        // synchronization context, which runs them in order; the answer is handed on after them,
        // so a prompt's last session/update is not overtaken by its completion.
        var handled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _rpc.SynchronizationContext!.Post(_ => handled.SetResult(), null);
        await handled.Task;
        return result;
    }

    /// <inheritdoc />
    public void RegisterAgentCallback(IAcpAgentCallback callback)
    {
        ThrowIfDisposed();

        if (callback is null)
            throw new ArgumentNullException(nameof(callback));

        // Each call adds another target to the same JsonRpc instance; a message that arrives before
        // its target is added finds no handler.
        var adapter = new AcpAgentCallbackRpcAdapter(callback);
        
        // Add the adapter to StreamJsonRpc
        // When the agent sends notifications/requests, they will be dispatched to the adapter's methods
        _rpc.AddLocalRpcTarget(adapter);
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Atomically set disposed flag to prevent double-disposal
        if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
            return;

        // Cancel any pending operations
        _cts.Cancel();
        // The token source is disposed at once and its token is never passed to any call, so
        // cancelling it does not itself stop calls in flight; that happens when _rpc is disposed.
        _cts.Dispose();

        // Dispose JSON-RPC instance and transport
        _rpc.Dispose();
        // The transport is disposed after JsonRpc so the read loop stops before the stream
        // underneath it closes.
        await _transport.DisposeAsync();
    }

    /// <summary>
    /// Throws <see cref="ObjectDisposedException"/> if this instance has been disposed
    /// </summary>
    private void ThrowIfDisposed()
    {
        if (_isDisposed != 0)
            throw new ObjectDisposedException(nameof(AcpRpcClient));
    }
}
