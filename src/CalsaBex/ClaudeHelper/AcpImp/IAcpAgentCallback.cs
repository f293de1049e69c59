/*
 * Defines the client side of an ACP connection: one method per request or notification an agent
 * can send back, each taking its typed record from these message files and returning the typed
 * reply. Two extra methods take a method name and raw JSON for calls outside those records. Every
 * method returns a ValueTask and takes an optional cancellation token.
 */
using System.Text.Json;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Client-side handler for the requests and notifications an ACP agent sends back over the
/// connection (permission prompts, session updates, file system and terminal access).
/// </summary>
public interface IAcpAgentCallback
{
    ValueTask<RequestPermissionResponse> RequestPermissionAsync(RequestPermissionRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns no reply value, matching a notification that gets no response.
    /// </summary>
    ValueTask SessionNotificationAsync(SessionNotification notification, CancellationToken cancellationToken = default);

    ValueTask<WriteTextFileResponse> WriteTextFileAsync(WriteTextFileRequest request, CancellationToken cancellationToken = default);

    ValueTask<ReadTextFileResponse> ReadTextFileAsync(ReadTextFileRequest request, CancellationToken cancellationToken = default);

    ValueTask<CreateTerminalResponse> CreateTerminalAsync(CreateTerminalRequest request, CancellationToken cancellationToken = default);

    ValueTask<TerminalOutputResponse> TerminalOutputAsync(TerminalOutputRequest request, CancellationToken cancellationToken = default);

    ValueTask<ReleaseTerminalResponse> ReleaseTerminalAsync(ReleaseTerminalRequest request, CancellationToken cancellationToken = default);

    ValueTask<WaitForTerminalExitResponse> WaitForTerminalExitAsync(WaitForTerminalExitRequest request, CancellationToken cancellationToken = default);

    ValueTask<KillTerminalCommandResponse> KillTerminalCommandAsync(KillTerminalCommandRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes and returns raw JSON, so the method name alone decides how the payload is read and
    /// what is sent back.
    /// </summary>
    ValueTask<JsonElement> ExtMethodAsync(string method, JsonElement request, CancellationToken cancellationToken = default);

    ValueTask ExtNotificationAsync(string method, JsonElement notification, CancellationToken cancellationToken = default);
}
