/*
 * Relays a browser WebSocket to the configured Doubao endpoint and back again. Connect rejects
 * non-upgrade requests and accepts the socket. HandleWebSocketConnection then reads credentials
 * and routing values from the query string and opens an upstream ClientWebSocket that carries them
 * as request headers. Two Task.Run loops share the two sockets and copy frames in opposite
 * directions. Each loop stops once either socket leaves the Open state. The method waits for both
 * loops, then its finally block closes and disposes the upstream socket and closes the browser
 * socket if it is still open.
 */
using System.Net.WebSockets;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Options;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("ws/[controller]")]
[AutoConstructor]
public partial class VoiceController : ControllerBase
{
    private readonly ILogger<VoiceController> _logger;
    /// <summary>
    /// Read once per connection through Value; it supplies ConnectionTimeoutSeconds, DoubaoEndpoint
    /// and BufferSize.
    /// </summary>
    private readonly IOptions<VoiceProxyOptions> _options;

    [HttpGet]
    public async Task Connect()
    {
        // A plain HTTP request gets 400 and no socket is created.
        if (!HttpContext.WebSockets.IsWebSocketRequest)
        {
            HttpContext.Response.StatusCode = 400;
            return;
        }

        // The socket is accepted before credentials are checked, so a missing credential is
        // reported to the browser with a close frame rather than an HTTP 400.
        var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync();
        // This await lasts for the whole proxy session, so the request stays open until both
        // forwarding loops have ended.
        await HandleWebSocketConnection(HttpContext, webSocket);
    }

    private async Task HandleWebSocketConnection(HttpContext context, WebSocket webSocket)
    {
        // Used only in log messages; "unknown" stands in when the connection has no remote IP
        // address.
        var remoteEndpoint = context.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        var options = _options.Value;

        _logger.LogInformation("WebSocket voice proxy connection requested from {RemoteAddress}", remoteEndpoint);

        // Extract authentication from query parameters
        // Browser WebSocket API does not support custom headers, so we use query parameters
        var appId = context.Request.Query["appid"].ToString();
        // IsNullOrEmpty below treats a key that is absent and a key with an empty value the same
        // way.
        var accessToken = context.Request.Query["access_token"].ToString();
        var resourceId = context.Request.Query["resource_id"].ToString();
        var connectId = context.Request.Query["connect_id"].ToString();

        // Both appid and access_token are required. The warning logs only whether each one is
        // present, never its value.
        if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(accessToken))
        {
            _logger.LogWarning("Missing required credentials in query parameters: appid={HasAppId}, access_token={HasAccessToken}",
                !string.IsNullOrEmpty(appId), !string.IsNullOrEmpty(accessToken));
            await webSocket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "Missing credentials", CancellationToken.None);
            return;
        }

        // resource_id is checked separately so the close reason tells the browser which value is
        // missing.
        if (string.IsNullOrEmpty(resourceId))
        {
            _logger.LogWarning("Missing required parameter: resource_id");
            await webSocket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "Missing resource_id", CancellationToken.None);
            return;
        }

        if (string.IsNullOrEmpty(connectId))
        {
            // connect_id is optional; without it, a 32-hex-digit GUID in "N" format is sent
            // upstream instead.
            connectId = Guid.NewGuid().ToString("N");
        }

        // Declared outside the try so the catch and finally blocks can close whatever was opened.
        WebSocket? frontendSocket = null;
        ClientWebSocket? doubaoSocket = null;

        try
        {
            frontendSocket = webSocket;
            // The first 8 hex characters of a new GUID, used only to correlate log lines; it is
            // unrelated to connectId.
            var connectionId = Guid.NewGuid().ToString("N")[..8];

            _logger.LogInformation("WebSocket connection accepted from {RemoteAddress}, ID: {ConnectionId}", remoteEndpoint, connectionId);

            // Connect to Doubao API
            doubaoSocket = new ClientWebSocket();

            // Set authentication and other required headers with dynamic values from query parameters
            doubaoSocket.Options.SetRequestHeader("X-Api-App-Key", appId);
            doubaoSocket.Options.SetRequestHeader("X-Api-Access-Key", accessToken);
            doubaoSocket.Options.SetRequestHeader("X-Api-Resource-Id", resourceId);
            doubaoSocket.Options.SetRequestHeader("X-Api-Connect-Id", connectId);
            // The request id is always freshly generated per connection and is never taken from
            // the query.
            doubaoSocket.Options.SetRequestHeader("X-Api-Request-Id", Guid.NewGuid().ToString("N"));
            doubaoSocket.Options.SetRequestHeader("User-Agent", "TallaTia-VoiceProxy/1.0");

            // Only up to four leading characters of each secret are logged; Math.Min keeps
            // Substring in range, so an appId of "ab" logs as "ab***".
            _logger.LogInformation("Connecting to Doubao API with headers: AppKey={AppKeyPrefix}***, AccessKey={AccessKeyPrefix}***, ResourceId={ResourceId}, ConnectId={ConnectId}, RequestId={RequestId}",
                appId.Substring(0, Math.Min(4, appId.Length)),
                accessToken.Substring(0, Math.Min(4, accessToken.Length)), resourceId, connectId, "[GENERATED]");

            // Only the connect step is bounded by this timeout; for example, a value of 10 cancels
            // ConnectAsync after ten seconds. Every later call uses CancellationToken.None.
            var connectCts = new CancellationTokenSource(TimeSpan.FromSeconds(options.ConnectionTimeoutSeconds));
            await doubaoSocket.ConnectAsync(new Uri(options.DoubaoEndpoint), connectCts.Token);

            _logger.LogInformation("Connected to Doubao API for connection {ConnectionId} with ResourceId: {ResourceId}, ConnectId: {ConnectId}",
                connectionId, resourceId, connectId);

            // Bidirectional forwarding, one buffer per direction
            var frontendBuffer = new byte[options.BufferSize];
            // The loops run concurrently, so sharing one array would let a receive in one
            // direction overwrite bytes the other direction has not yet sent.
            var doubaoBuffer = new byte[options.BufferSize];

            // Frontend → Doubao
            var frontendToDoubaoTask = Task.Run(async () =>
            {
                try
                {
                    // Checking both states ends this loop as soon as either side has closed or
                    // aborted.
                    while (frontendSocket.State == WebSocketState.Open &&
                           doubaoSocket.State == WebSocketState.Open)
                    {
                        // With no cancellation token, this waits until a frame arrives, a close
                        // arrives, or the socket fails.
                        var result = await frontendSocket.ReceiveAsync(new ArraySegment<byte>(frontendBuffer), CancellationToken.None);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            _logger.LogInformation("Frontend requested close for connection {ConnectionId}", connectionId);
                            // A browser close is passed upstream as a normal closure, and this
                            // loop exits.
                            await doubaoSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Frontend closed", CancellationToken.None);
                            break;
                        }

                        _logger.LogDebug("Forwarding message from frontend to Doubao: {MessageType}, {Size} bytes", result.MessageType, result.Count);
                        // Only result.Count bytes are sent, keeping the type and end flag. With a
                        // BufferSize of 4096, a 10000-byte message goes out as 4096, 4096 and 1808
                        // bytes, and only the last carries EndOfMessage.
                        await doubaoSocket.SendAsync(new ArraySegment<byte>(frontendBuffer, 0, result.Count),
                            result.MessageType, result.EndOfMessage, CancellationToken.None);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Expected on cancellation
                }
                catch (Exception ex)
                {
                    // Failures in this direction are only logged; nothing is closed here.
                    _logger.LogError(ex, "Error forwarding messages from frontend to Doubao: {ConnectionId}", connectionId);
                }
            });

            // Doubao → Frontend
            var doubaoToFrontendTask = Task.Run(async () =>
            {
                try
                {
                    while (doubaoSocket.State == WebSocketState.Open &&
                           frontendSocket.State == WebSocketState.Open)
                    {
                        var result = await doubaoSocket.ReceiveAsync(new ArraySegment<byte>(doubaoBuffer), CancellationToken.None);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            _logger.LogInformation("Doubao requested close for connection {ConnectionId}", connectionId);
                            // An upstream close reaches the browser as a normal closure.
                            await frontendSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Doubao closed", CancellationToken.None);
                            break;
                        }

                        _logger.LogDebug("Forwarding message from Doubao to frontend: {MessageType}, {Size} bytes", result.MessageType, result.Count);
                        await frontendSocket.SendAsync(new ArraySegment<byte>(doubaoBuffer, 0, result.Count),
                            result.MessageType, result.EndOfMessage, CancellationToken.None);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Expected on cancellation
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error forwarding messages from Doubao to frontend: {ConnectionId}", connectionId);
                    try
                    {
                        // Closing the frontend output lets the opposite loop's receive finish.
                        if (frontendSocket.State == WebSocketState.Open)
                        {
                            // CloseOutputAsync sends the close frame without waiting for the
                            // browser's reply.
                            await frontendSocket.CloseOutputAsync(WebSocketCloseStatus.InternalServerError, "Proxy error", CancellationToken.None);
                        }
                    }
                    catch
                    {
                        // Ignore close errors
                    }
                }
            });

            // Wait for either direction to complete
            await Task.WhenAny(frontendToDoubaoTask, doubaoToFrontendTask);

            // Wait for both directions to finish
            await Task.WhenAll(frontendToDoubaoTask, doubaoToFrontendTask);
        }
        catch (TaskCanceledException)
        {
            // The only token that can cancel anything in this method is the connect timeout, so
            // this case is logged as a timeout.
            _logger.LogWarning("WebSocket connection timeout occurred");
        }
        catch (WebSocketException ex)
        {
            _logger.LogError(ex, "WebSocket error occurred: {Message}", ex.Message);
            // The browser socket can still be open when the upstream connect or a send fails, so
            // it is told about the error before cleanup.
            if (frontendSocket?.State == WebSocketState.Open)
            {
                try
                {
                    await frontendSocket.CloseAsync(WebSocketCloseStatus.InternalServerError, "Proxy error", CancellationToken.None);
                }
                catch
                {
                    // Ignore close errors
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error in WebSocket proxy: {Message}", ex.Message);
        }
        finally
        {
            _logger.LogInformation("Closing WebSocket connection");

            // The upstream socket is closed if needed and then disposed. Errors are logged rather
            // than rethrown, so the browser-side cleanup below still runs.
            if (doubaoSocket != null)
            {
                try
                {
                    if (doubaoSocket.State == WebSocketState.Open)
                    {
                        await doubaoSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Cleanup", CancellationToken.None);
                    }
                    doubaoSocket.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error disposing Doubao WebSocket");
                }
            }

            if (frontendSocket != null)
            {
                try
                {
                    // The browser socket is only closed here, not disposed.
                    if (frontendSocket.State == WebSocketState.Open)
                    {
                        await frontendSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Cleanup", CancellationToken.None);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error disposing frontend WebSocket");
                }
            }

            _logger.LogInformation("WebSocket proxy connection closed");
        }
    }
}
