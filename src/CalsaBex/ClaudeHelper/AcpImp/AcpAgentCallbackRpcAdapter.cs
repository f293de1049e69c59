/*
 * Exposes an IAcpAgentCallback as a StreamJsonRpc target object. Each JsonRpcMethod attribute
 * binds an incoming ACP method name such as session/update or terminal/create to a method that
 * packs its flat arguments into the matching request object and forwards it to the wrapped
 * callback. The callback's ValueTask results are turned into Task with AsTask so StreamJsonRpc can
 * await them. The adapter holds no state beyond the callback, so concurrency and ordering are
 * whatever the callback and the RPC connection provide.
 */
using System.Text.Json;
using CalsaBex.ClaudeHelper.Types;
using StreamJsonRpc;

namespace CalsaBex.ClaudeHelper.AcpImp;

internal sealed class AcpAgentCallbackRpcAdapter : IAcpAgentCallbackRpc
{
    /// <summary>
    /// The only state; every forwarded call goes to this instance.
    /// </summary>
    private readonly IAcpAgentCallback _callback;

    public AcpAgentCallbackRpcAdapter(IAcpAgentCallback callback)
    {
        // A null callback is rejected here so the forwarding methods never need to check it.
        _callback = callback ?? throw new ArgumentNullException(nameof(callback));
    }

    /// <summary>
    /// StreamJsonRpc fills the trailing CancellationToken and cancels it when the remote side
    /// cancels the request; the same token is passed on to the callback.
    /// </summary>
    [JsonRpcMethod("session/request_permission")]
    public Task<RequestPermissionResponse> RequestPermissionAsync(string sessionId, object toolCall, PermissionOption[] options, CancellationToken cancellationToken = default)
        => _callback.RequestPermissionAsync(new RequestPermissionRequest { SessionId = sessionId, ToolCall = toolCall, Options = options }, cancellationToken).AsTask();

    [JsonRpcMethod("session/update")]
    public Task SessionNotificationAsync(string sessionId, SessionUpdate update, CancellationToken cancellationToken = default)
        => _callback.SessionNotificationAsync(new SessionNotification { SessionId = sessionId, Update = update }, cancellationToken).AsTask();

    [JsonRpcMethod("fs/write_text_file")]
    public Task<WriteTextFileResponse> WriteTextFileAsync(string sessionId, string path, string content, CancellationToken cancellationToken = default)
        => _callback.WriteTextFileAsync(new WriteTextFileRequest { SessionId = sessionId, Path = path, Content = content }, cancellationToken).AsTask();

    /// <summary>
    /// limit and line are optional on the wire, so they arrive as null when the caller omits them
    /// and are passed through unchanged.
    /// </summary>
    [JsonRpcMethod("fs/read_text_file")]
    public Task<ReadTextFileResponse> ReadTextFileAsync(string sessionId, string path, uint? limit = null, uint? line = null, CancellationToken cancellationToken = default)
        => _callback.ReadTextFileAsync(new ReadTextFileRequest { SessionId = sessionId, Path = path, Limit = limit, Line = line }, cancellationToken).AsTask();

    [JsonRpcMethod("terminal/create")]
    public Task<CreateTerminalResponse> CreateTerminalAsync(string sessionId, string command, string[] args, string cwd, EnvVariable[] env, ulong? outputByteLimit, CancellationToken cancellationToken = default)
        => _callback.CreateTerminalAsync(new CreateTerminalRequest { SessionId = sessionId, Command = command, Args = args, Cwd = cwd, Env = env, OutputByteLimit = outputByteLimit }, cancellationToken).AsTask();

    [JsonRpcMethod("terminal/output")]
    public Task<TerminalOutputResponse> TerminalOutputAsync(string sessionId, string terminalId, CancellationToken cancellationToken = default)
        => _callback.TerminalOutputAsync(new TerminalOutputRequest { SessionId = sessionId, TerminalId = terminalId }, cancellationToken).AsTask();

    [JsonRpcMethod("terminal/release")]
    public Task<ReleaseTerminalResponse> ReleaseTerminalAsync(string sessionId, string terminalId, CancellationToken cancellationToken = default)
        => _callback.ReleaseTerminalAsync(new ReleaseTerminalRequest { SessionId = sessionId, TerminalId = terminalId }, cancellationToken).AsTask();

    [JsonRpcMethod("terminal/wait_for_exit")]
    public Task<WaitForTerminalExitResponse> WaitForTerminalExitAsync(string sessionId, string terminalId, CancellationToken cancellationToken = default)
        => _callback.WaitForTerminalExitAsync(new WaitForTerminalExitRequest { SessionId = sessionId, TerminalId = terminalId }, cancellationToken).AsTask();

    [JsonRpcMethod("terminal/kill")]
    public Task<KillTerminalCommandResponse> KillTerminalCommandAsync(string sessionId, string terminalId, CancellationToken cancellationToken = default)
        => _callback.KillTerminalCommandAsync(new KillTerminalCommandRequest { SessionId = sessionId, TerminalId = terminalId }, cancellationToken).AsTask();

    /// <summary>
    /// Extension calls pass the method name and raw JSON body straight to the callback with no
    /// request object, so their shape is left to the callback.
    /// </summary>
    [JsonRpcMethod("ext_method")]
    public Task<JsonElement> ExtMethodAsync(string method, JsonElement request, CancellationToken cancellationToken = default)
        => _callback.ExtMethodAsync(method, request, cancellationToken).AsTask();

    [JsonRpcMethod("ext_notification")]
    public Task ExtNotificationAsync(string method, JsonElement notification, CancellationToken cancellationToken = default)
        => _callback.ExtNotificationAsync(method, notification, cancellationToken).AsTask();

    [JsonRpcMethod("comment")]
    public Task CommentAsync(string comment, CancellationToken cancellationToken = default)
    {
        // The comment is wrapped in a CommentRequest that is then discarded, and the call
        // completes at once without reaching the callback.
        _ = new CommentRequest { Comment = comment };
        return Task.CompletedTask;
    }
}
