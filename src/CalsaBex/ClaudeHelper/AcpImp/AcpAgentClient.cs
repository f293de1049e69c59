using System.Text.Json;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// High-level ACP agent client implementation
/// </summary>
/// <remarks>
/// <para>
/// Extends the low-level transport layer (<see cref="AcpRpcClient"/>) with type-safe
/// API for common ACP operations.
/// </para>
/// <para>
/// <strong>Thread Safety:</strong> All public methods are thread-safe.
/// </para>
/// <para>
/// <strong>Resource Management:</strong> Implements <see cref="IAsyncDisposable"/> for
/// proper async cleanup. Always dispose using <c>await using</c> or explicit disposal.
/// </para>
/// </remarks>
public sealed class AcpAgentClient : IAcpAgentClient
{
    private readonly IAcpRpcClient _rpcClient;
    /// <summary>
    /// Holds the last callback passed to RegisterCallback; each registration also adds a new target
    /// on the RPC client, so earlier callbacks stay attached there.
    /// </summary>
    private IAcpAgentCallback? _callback;
    private int _isDisposed;

    /// <inheritdoc />
    public bool IsDisposed => _isDisposed != 0;

    /// <summary>
    /// Creates a new ACP agent client with the specified RPC client
    /// </summary>
    /// <param name="rpcClient">The low-level RPC client for transport</param>
    public AcpAgentClient(IAcpRpcClient rpcClient)
    {
        _rpcClient = rpcClient ?? throw new ArgumentNullException(nameof(rpcClient));
    }

    /// <inheritdoc />
    public Task<InitializeResponse> InitializeAsync(InitializeRequest request, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return _rpcClient.InvokeAsync<InitializeResponse>("initialize", request, cancellationToken);
    }

    /// <inheritdoc />
    public Task<AuthenticateResponse> AuthenticateAsync(AuthenticateRequest request, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return _rpcClient.InvokeAsync<AuthenticateResponse>("authenticate", request, cancellationToken);
    }

    /// <inheritdoc />
    public Task<NewSessionResponse> NewSessionAsync(NewSessionRequest request, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        // The argument check runs synchronously so a disposed client throws at the call rather
        // than inside the returned task.
        return NewSessionCoreAsync(request, cancellationToken);
    }

    /// <inheritdoc />
    public Task<PromptResponse> PromptAsync(PromptRequest request, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return _rpcClient.InvokeAsync<PromptResponse>("session/prompt", request, cancellationToken);
    }

    /// <inheritdoc />
    public Task CancelAsync(CancelNotification notification, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        // Sent as a one-way notification; the agent sends no reply, so the returned task
        // completes once the message is written.
        return _rpcClient.NotifyAsync("session/cancel", notification);
    }

    /// <inheritdoc />
    public Task<LoadSessionResponse> LoadSessionAsync(LoadSessionRequest request, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return _rpcClient.InvokeAsync<LoadSessionResponse>("session/load", request, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SetSessionModeResponse> SetSessionModeAsync(SetSessionModeRequest request, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return _rpcClient.InvokeAsync<SetSessionModeResponse>("session/set_mode", request, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SetSessionModelResponse> SetSessionModelAsync(SetSessionModelRequest request, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return _rpcClient.InvokeAsync<SetSessionModelResponse>("session/set_model", request, cancellationToken);
    }

    /// <inheritdoc />
    public Task<JsonElement> ExtMethodAsync(string method, JsonElement request, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        // Forwards any method name unchanged; the result comes back as a raw JsonElement so
        // callers parse extension payloads themselves.
        return _rpcClient.InvokeAsync<JsonElement>(method, request, cancellationToken);
    }

    /// <inheritdoc />
    public Task ExtNotificationAsync(string method, JsonElement notification, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return _rpcClient.NotifyAsync(method, notification);
    }

    /// <summary>
    /// Registers a callback handler for agent notifications
    /// </summary>
    /// <param name="callback">The callback handler to register</param>
    /// <remarks>
    /// <para>
    /// Only one callback can be registered at a time. Registering a new callback
    /// replaces the previous one.
    /// </para>
    /// <para>
    /// Callback methods are invoked on a background thread. Implementations should
    /// be thread-safe and avoid blocking operations.
    /// </para>
    /// </remarks>
    public void RegisterCallback(IAcpAgentCallback callback)
    {
        ThrowIfDisposed();
        _callback = callback ?? throw new ArgumentNullException(nameof(callback));
        _rpcClient.RegisterAgentCallback(callback);
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Exchange makes disposal run once even when DisposeAsync and Dispose race; later calls
        // return at once without touching the RPC client again.
        if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
            return;

        // Dispose RPC client
        if (_rpcClient is not null)
            await _rpcClient.DisposeAsync();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Synchronous dispose - blocks until async dispose completes
        DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    private void ThrowIfDisposed()
    {
        if (_isDisposed != 0)
            throw new ObjectDisposedException(nameof(AcpAgentClient));
    }

    private async Task<NewSessionResponse> NewSessionCoreAsync(NewSessionRequest request, CancellationToken cancellationToken)
    {
        // Read as JsonElement rather than NewSessionResponse because the agent may reply with an
        // object or with a string that wraps one.
        var rawResult = await _rpcClient.InvokeAsync<JsonElement>("session/new", request, cancellationToken);
        return ParseNewSessionResponse(rawResult);
    }

    /// <summary>
    /// Accepts an object result directly, unwraps a string result and parses it, and rejects null,
    /// undefined, arrays, numbers and booleans with JsonException.
    /// </summary>
    internal static NewSessionResponse ParseNewSessionResponse(JsonElement rawResult)
    {
        switch (rawResult.ValueKind)
        {
            case JsonValueKind.Object:
                return CreateNewSessionResponse(rawResult);

            case JsonValueKind.String:
                // A JSON string whose content is itself a JSON object, possibly with comment lines
                // before it, is handed to the string overload.
                return ParseNewSessionResponse(rawResult.GetString() ?? string.Empty);

            case JsonValueKind.Undefined:
            case JsonValueKind.Null:
                throw new JsonException("session/new returned an empty result.");

            default:
                throw new JsonException($"session/new returned unsupported result kind: {rawResult.ValueKind}.");
        }
    }

    /// <summary>
    /// Scans the string for the first payload that parses to a JSON object after comment lines are
    /// stripped; arrays, scalars and malformed fragments are skipped. For example "//
    /// note\n{\"sessionId\":\"a\"}" yields session "a".
    /// </summary>
    internal static NewSessionResponse ParseNewSessionResponse(string rawResult)
    {
        if (string.IsNullOrWhiteSpace(rawResult))
            throw new JsonException("session/new returned an empty string result.");

        foreach (var payload in AcpTransportMessageHandler.SplitIncomingPayloads(rawResult))
        {
            var sanitized = AcpTransportMessageHandler.SanitizeIncomingMessage(payload, out _);
            if (string.IsNullOrWhiteSpace(sanitized))
                continue;

            try
            {
                // The document is disposed on leaving the block, so CreateNewSessionResponse must
                // clone any element it keeps, as it does for _meta.
                using var document = JsonDocument.Parse(sanitized);
                if (document.RootElement.ValueKind == JsonValueKind.Object)
                    return CreateNewSessionResponse(document.RootElement);
            }
            catch (JsonException)
            {
                // Ignore malformed payloads and keep scanning any trailing sanitized object content.
            }
        }

        // Reached when every payload was blank, a comment, malformed or not an object.
        throw new JsonException("session/new returned a string result that did not contain a valid JSON object.");
    }

    private static NewSessionResponse CreateNewSessionResponse(JsonElement result)
    {
        // sessionId must be present, be a JSON string and not be blank; every other property is
        // optional.
        if (!result.TryGetProperty("sessionId", out var sessionIdElement) ||
            sessionIdElement.ValueKind != JsonValueKind.String ||
            string.IsNullOrWhiteSpace(sessionIdElement.GetString()))
        {
            throw new JsonException("session/new result did not include a valid sessionId.");
        }

        return new NewSessionResponse
        {
            SessionId = sessionIdElement.GetString()!,
            Meta = result.TryGetProperty("_meta", out var metaElement) ? metaElement.Clone() : null,
            Models = TryDeserializeOptionalProperty<SessionModelState>(result, "models"),
            Modes = TryDeserializeOptionalProperty<SessionModeState>(result, "modes"),
        };
    }

    /// <summary>
    /// Returns default for a missing, null or undeserializable property, so a bad models or modes
    /// block never fails the whole session/new result.
    /// </summary>
    private static T? TryDeserializeOptionalProperty<T>(JsonElement parent, string propertyName)
    {
        if (!parent.TryGetProperty(propertyName, out var propertyElement)
            || propertyElement.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return default;
        }

        try
        {
            return JsonSerializer.Deserialize<T>(propertyElement.GetRawText());
        }
        catch (JsonException)
        {
            return default;
        }
    }
}
