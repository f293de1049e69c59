using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Web.Controllers;
using CalsaBex.Web.DoubaoVoice.SDK;
using CalsaBex.Web.DoubaoVoice.SDK.Audio;
using CalsaBex.Web.DoubaoVoice.SDK.Protocol;
using CalsaBex.Web.DoubaoVoice.WebProxy.Abstractions;
using CalsaBex.Web.DoubaoVoice.WebProxy.Models;
using CalsaBex.Web.DoubaoVoice.WebProxy.Services;
using MessageType = CalsaBex.Web.DoubaoVoice.WebProxy.Models.MessageType;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Handlers;

/// <summary>
/// Relays /api/doubao/ws to the speech server (VoiceProxy:DoubaoEndpoint). The browser sends JSON
/// control messages (config, control, heartbeat) and binary PCM chunks; the handler speaks the
/// binary protocol upstream through DoubaoVoiceClient and sends status, result and error control
/// messages back.
/// </summary>
public class DoubaoWebSocketHandler : IDoubaoWebSocketHandler
{
    private static readonly ConcurrentDictionary<string, ClientConnection> Connections = new();

    private static readonly JsonSerializerOptions PayloadOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    private readonly IDoubaoSessionManager _sessionManager;
    private readonly IDoubaoRecognitionHotwordComposer _hotwordComposer;
    private readonly IOptions<VoiceProxyOptions> _options;
    private readonly ILogger<DoubaoWebSocketHandler> _logger;
    private readonly AudioValidator _audioValidator = new();

    private sealed class ClientConnection(WebSocket socket)
    {
        public WebSocket Socket { get; } = socket;

        public SemaphoreSlim SendLock { get; } = new(1, 1);

        public DoubaoVoiceClient? Upstream { get; set; }

        public Task? UpstreamReceiveTask { get; set; }

        public DateTime? UpstreamConnectedAt { get; set; }
    }

    public DoubaoWebSocketHandler(
        IDoubaoSessionManager sessionManager,
        IDoubaoRecognitionHotwordComposer hotwordComposer,
        IOptions<VoiceProxyOptions> options,
        ILogger<DoubaoWebSocketHandler> logger)
    {
        _sessionManager = sessionManager;
        _hotwordComposer = hotwordComposer;
        _options = options;
        _logger = logger;
        _sessionManager.SetMessageSender(SendControlMessageAsync);
        _sessionManager.SetDoubaoConnectionStatusProvider(GetUpstreamStatus);
    }

    public async Task HandleAsync(HttpContext context)
    {
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var connectionId = Guid.NewGuid().ToString("N");
        var connection = new ClientConnection(socket);
        Connections[connectionId] = connection;
        var session = _sessionManager.CreateSession(connectionId);

        try
        {
            await SendControlMessageAsync(connectionId, ControlMessage.CreateStatus(
                "connected", session.SessionId, phase: "handshake", canRecord: false, correlationId: session.CorrelationId));

            await ReceiveClientMessagesAsync(connectionId, connection, session, context.RequestAborted);
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException)
        {
            session.MarkTerminal("transport", "client-disconnected", "CLIENT_TRANSPORT_ERROR", "transport");
            _logger.LogInformation(ex, "Voice proxy client {ConnectionId} disconnected", connectionId);
        }
        finally
        {
            await CloseUpstreamAsync(connection);
            _sessionManager.UpdateSessionState(connectionId, SessionState.Closed);
            _sessionManager.LogSessionSummary(session, "SESSION CLOSED");
            Connections.TryRemove(connectionId, out _);
            _sessionManager.RemoveSession(connectionId);
            if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, session.CloseReason ?? "Closed", CancellationToken.None);
            }
        }
    }

    private async Task ReceiveClientMessagesAsync(
        string connectionId,
        ClientConnection connection,
        DoubaoSession session,
        CancellationToken cancellationToken)
    {
        var buffer = new byte[Math.Max(1024, _options.Value.BufferSize)];
        using var message = new MemoryStream();
        while (connection.Socket.State == WebSocketState.Open)
        {
            var result = await connection.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                session.MarkTerminal("closed", session.CloseReason ?? "client-closed");
                return;
            }

            message.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage)
            {
                continue;
            }

            var data = message.ToArray();
            message.SetLength(0);
            _sessionManager.UpdateLastMessageReceived(connectionId);

            if (result.MessageType == WebSocketMessageType.Binary)
            {
                await ForwardAudioAsync(connectionId, connection, session, data, cancellationToken);
            }
            else
            {
                await HandleControlMessageAsync(connectionId, connection, session, Encoding.UTF8.GetString(data), cancellationToken);
            }
        }
    }

    private async Task HandleControlMessageAsync(
        string connectionId,
        ClientConnection connection,
        DoubaoSession session,
        string json,
        CancellationToken cancellationToken)
    {
        ControlMessage? message;
        try
        {
            message = ControlMessage.FromJson(json);
        }
        catch (JsonException ex)
        {
            await _sessionManager.SendErrorAsync(connectionId, $"Invalid control message: {ex.Message}", "INVALID_MESSAGE");
            return;
        }

        if (message is null)
        {
            return;
        }

        switch (message.Type)
        {
            case MessageType.Config:
                var config = ReadPayload<ClientConfigDto>(message);
                if (config is null)
                {
                    await _sessionManager.SendErrorAsync(connectionId, "Config message without payload", "INVALID_CONFIG");
                    return;
                }

                try
                {
                    _sessionManager.SetClientConfig(connectionId, config);
                }
                catch (ArgumentException ex)
                {
                    await _sessionManager.SendErrorAsync(connectionId, ex.Message, "INVALID_CONFIG", phase: "config");
                    return;
                }

                await ConnectUpstreamAsync(connectionId, connection, session, cancellationToken);
                break;

            case MessageType.Control:
                var request = ReadPayload<SessionControlRequest>(message);
                if (request is null)
                {
                    return;
                }

                if (request.Telemetry is not null)
                {
                    session.RecordTelemetry(request.Telemetry);
                }

                await HandleCommandAsync(connectionId, connection, session, request.Command, cancellationToken);
                break;

            case MessageType.Heartbeat:
                _sessionManager.UpdateHeartbeat(connectionId);
                var heartbeat = ReadPayload<HeartbeatPayload>(message);
                await SendControlMessageAsync(connectionId, ControlMessage.CreateHeartbeatAck(
                    heartbeat?.Timestamp ?? DateTime.UtcNow.ToString("o")));
                break;

            default:
                _logger.LogDebug("Ignoring voice proxy message of type {Type} from {ConnectionId}", message.Type, connectionId);
                break;
        }
    }

    private async Task HandleCommandAsync(
        string connectionId,
        ClientConnection connection,
        DoubaoSession session,
        ControlCommand command,
        CancellationToken cancellationToken)
    {
        switch (command)
        {
            case ControlCommand.StartRecognition:
                session.ResetRecognitionMetrics();
                if (session.UpstreamState != UpstreamConnectionState.Ready)
                {
                    // Recording starts once the upstream is ready.
                    session.QueuePendingStart();
                    return;
                }

                _sessionManager.UpdateSessionState(connectionId, SessionState.Recognizing);
                await SendStatusAsync(connectionId, session, "recognizing", "recognition", canRecord: true);
                break;

            case ControlCommand.PauseRecognition:
                session.IsPaused = true;
                _sessionManager.UpdateSessionState(connectionId, SessionState.Paused);
                await SendStatusAsync(connectionId, session, "paused", "recognition", canRecord: false);
                break;

            case ControlCommand.ResumeRecognition:
                session.IsPaused = false;
                _sessionManager.UpdateSessionState(connectionId, SessionState.Recognizing);
                await SendStatusAsync(connectionId, session, "recognizing", "recognition", canRecord: true);
                break;

            case ControlCommand.EndRecognition:
                session.ClientEndedRecognition = true;
                session.HasReceivedEndSignal = true;
                if (connection.Upstream is { IsConnected: true } upstream)
                {
                    // The empty last segment ends the audio stream; the final result follows.
                    var bytes = await upstream.SendAudioAsync([], isLastSegment: true, cancellationToken);
                    session.RecordUpstreamForward(bytes);
                }

                break;
        }
    }

    private async Task ConnectUpstreamAsync(
        string connectionId,
        ClientConnection connection,
        DoubaoSession session,
        CancellationToken cancellationToken)
    {
        var options = _options.Value;
        if (!Uri.TryCreate(options.DoubaoEndpoint, UriKind.Absolute, out var endpoint))
        {
            session.MarkUpstreamFailure("UPSTREAM_NOT_CONFIGURED");
            await _sessionManager.SendErrorAsync(connectionId, "VoiceProxy:DoubaoEndpoint is not set to an absolute address", "UPSTREAM_NOT_CONFIGURED", phase: "connect");
            return;
        }

        await CloseUpstreamAsync(connection);

        var config = session.ClientConfig!;
        var hotwords = _hotwordComposer.Compose(config.ContextText, config.BoostingTableId, config.CombineMode, string.Empty);
        var voiceConfig = config.ToDoubaoVoiceConfig(endpoint, options.ConnectionTimeoutSeconds, options.BufferSize);
        voiceConfig = new DoubaoVoiceConfig
        {
            Endpoint = voiceConfig.Endpoint,
            AppId = voiceConfig.AppId,
            AccessToken = voiceConfig.AccessToken,
            ResourceId = voiceConfig.ResourceId,
            ConnectId = session.CorrelationId,
            SampleRate = voiceConfig.SampleRate,
            Channels = voiceConfig.Channels,
            BitsPerSample = voiceConfig.BitsPerSample,
            EnablePunctuation = voiceConfig.EnablePunctuation,
            ContextText = hotwords.ContextText,
            BoostingTableId = hotwords.BoostingTableId,
            CombineMode = hotwords.CombineMode,
            ConnectionTimeoutSeconds = voiceConfig.ConnectionTimeoutSeconds,
            BufferSize = voiceConfig.BufferSize
        };

        session.MarkUpstreamWaiting(TimeSpan.FromSeconds(options.ConnectionTimeoutSeconds));
        _sessionManager.UpdateSessionState(connectionId, SessionState.Connecting);
        await SendStatusAsync(connectionId, session, "connecting", "connect", canRecord: false,
            readyTimeoutMs: options.ConnectionTimeoutSeconds * 1000);

        var upstream = new DoubaoVoiceClient(voiceConfig, _logger);
        try
        {
            await upstream.ConnectAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException)
        {
            upstream.Dispose();
            var code = ex is OperationCanceledException ? "UPSTREAM_CONNECT_TIMEOUT" : "UPSTREAM_CONNECT_FAILED";
            session.MarkUpstreamFailure(code);
            session.RecordUpstreamFailure(code, ex.Message);
            _sessionManager.UpdateSessionState(connectionId, SessionState.Error);
            await _sessionManager.SendErrorAsync(connectionId, ex.Message, code, phase: "connect");
            return;
        }

        connection.Upstream = upstream;
        connection.UpstreamConnectedAt = DateTime.UtcNow;
        session.MarkUpstreamReady();
        connection.UpstreamReceiveTask = Task.Run(() => RelayUpstreamResponsesAsync(connectionId, upstream, session));

        if (session.PendingStartRecognition)
        {
            session.ConsumePendingStart();
            _sessionManager.UpdateSessionState(connectionId, SessionState.Recognizing);
            await SendStatusAsync(connectionId, session, "recognizing", "recognition", canRecord: true);
        }
        else
        {
            await SendStatusAsync(connectionId, session, "ready", "connect", canRecord: true);
        }
    }

    private async Task ForwardAudioAsync(
        string connectionId,
        ClientConnection connection,
        DoubaoSession session,
        byte[] pcm,
        CancellationToken cancellationToken)
    {
        var sampleRate = session.ClientConfig?.SampleRate ?? 16000;
        session.RecordClientBinary(pcm.Length, _audioValidator.Validate(pcm, sampleRate).DurationMs);

        if (session.IsPaused || session.HasReceivedEndSignal)
        {
            return;
        }

        if (connection.Upstream is not { IsConnected: true } upstream)
        {
            await _sessionManager.SendErrorAsync(connectionId, "Audio received before the speech server is connected", "UPSTREAM_NOT_READY", phase: "recognition");
            return;
        }

        if (session.CheckTimeout())
        {
            session.MarkTerminal("recognition", "timeout", "RECOGNITION_TIMEOUT", "timeout");
            await _sessionManager.SendErrorAsync(connectionId, "Recognition exceeded its time limit", "RECOGNITION_TIMEOUT",
                phase: "recognition", closeReason: "timeout", summary: _sessionManager.BuildCloseSummary(session));
            await connection.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "timeout", cancellationToken);
            return;
        }

        var bytes = await upstream.SendAudioAsync(pcm, isLastSegment: false, cancellationToken);
        session.RecordUpstreamForward(bytes);
    }

    private async Task RelayUpstreamResponsesAsync(string connectionId, DoubaoVoiceClient upstream, DoubaoSession session)
    {
        try
        {
            while (upstream.IsConnected)
            {
                var response = await upstream.ReceiveAsync();
                if (response is null)
                {
                    session.RecordUpstreamFailure(null, null, "upstream-closed");
                    break;
                }

                if (response.IsError)
                {
                    var code = $"UPSTREAM_{response.ErrorCode}";
                    session.RecordUpstreamFailure(code, response.ErrorMessage);
                    session.MarkTerminal("recognition", "upstream-error", code, "upstream");
                    await _sessionManager.SendErrorAsync(connectionId, response.ErrorMessage ?? "Speech server error", code,
                        phase: "recognition", closeReason: "upstream-error", summary: _sessionManager.BuildCloseSummary(session));
                    break;
                }

                var result = ToRecognitionResult(response);
                session.RecordResult(result.IsFinal, result.Text);
                await _sessionManager.SendResultAsync(connectionId, result);

                if (response.IsLast)
                {
                    session.MarkTerminal("completed", "final-result", classification: "completed");
                    session.SummarySent = true;
                    await SendControlMessageAsync(connectionId, ControlMessage.CreateStatus(
                        "completed", session.SessionId, "completed", canRecord: false, correlationId: session.CorrelationId,
                        closeReason: "final-result", summary: _sessionManager.BuildCloseSummary(session)));
                    break;
                }
            }
        }
        catch (Exception ex) when (ex is WebSocketException or InvalidDataException or JsonException)
        {
            session.RecordUpstreamFailure("UPSTREAM_PROTOCOL_ERROR", ex.Message);
            _logger.LogWarning(ex, "Speech server relay of {ConnectionId} failed", connectionId);
            await _sessionManager.SendErrorAsync(connectionId, ex.Message, "UPSTREAM_PROTOCOL_ERROR", phase: "recognition");
        }
    }

    internal static RecognitionResultDto ToRecognitionResult(ServerResponse response)
    {
        var utterances = response.Result?.Utterances ?? [];
        return new RecognitionResultDto
        {
            Text = response.Result?.Text ?? string.Empty,
            Duration = response.AudioInfo?.Duration ?? 0,
            IsFinal = response.IsLast,
            Utterances = utterances.Select(utterance => new UtteranceDto
            {
                Text = utterance.Text,
                StartTime = utterance.StartTime,
                EndTime = utterance.EndTime,
                Definite = utterance.Definite,
                Words = (utterance.Words ?? []).Select(word => new WordDto
                {
                    Text = word.Text,
                    StartTime = word.StartTime,
                    EndTime = word.EndTime
                }).ToList()
            }).ToList()
        };
    }

    private Task SendStatusAsync(
        string connectionId,
        DoubaoSession session,
        string status,
        string phase,
        bool canRecord,
        int? readyTimeoutMs = null)
    {
        return SendControlMessageAsync(connectionId, ControlMessage.CreateStatus(
            status, session.SessionId, phase, canRecord, readyTimeoutMs, session.CorrelationId));
    }

    private static async Task SendControlMessageAsync(string connectionId, ControlMessage message)
    {
        if (!Connections.TryGetValue(connectionId, out var connection) || connection.Socket.State != WebSocketState.Open)
        {
            return;
        }

        var bytes = Encoding.UTF8.GetBytes(message.ToJson());
        await connection.SendLock.WaitAsync();
        try
        {
            await connection.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally
        {
            connection.SendLock.Release();
        }
    }

    private static (bool, string, double?) GetUpstreamStatus(string connectionId)
    {
        if (!Connections.TryGetValue(connectionId, out var connection) || connection.Upstream is null)
        {
            return (false, "NotConnected", null);
        }

        double? duration = connection.UpstreamConnectedAt is { } connectedAt
            ? (DateTime.UtcNow - connectedAt).TotalSeconds
            : null;
        return (connection.Upstream.IsConnected, connection.Upstream.State, duration);
    }

    private static T? ReadPayload<T>(ControlMessage message) where T : class
    {
        return message.Payload is JsonElement element && element.ValueKind == JsonValueKind.Object
            ? element.Deserialize<T>(PayloadOptions)
            : null;
    }

    private static async Task CloseUpstreamAsync(ClientConnection connection)
    {
        if (connection.Upstream is not { } upstream)
        {
            return;
        }

        connection.Upstream = null;
        try
        {
            await upstream.DisconnectAsync();
            if (connection.UpstreamReceiveTask is not null)
            {
                await connection.UpstreamReceiveTask;
            }
        }
        catch (WebSocketException)
        {
            // The speech server may already have dropped the connection.
        }
        finally
        {
            upstream.Dispose();
        }
    }
}
