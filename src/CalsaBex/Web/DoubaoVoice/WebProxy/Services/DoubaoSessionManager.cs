/*
 * Keeps one DoubaoSession per connection id in concurrent dictionaries and hands out the same
 * mutable object to every caller. A session gathers per-recognition audio and telemetry counters,
 * upstream readiness state and terminal details; ResetRecognitionMetrics starts each recognition
 * from zero. The manager creates and removes sessions, raising events for each. It sends results
 * and errors through a delegate that must be set with SetMessageSender first, otherwise those
 * sends do nothing. A timer logs a snapshot of all sessions every 30 seconds, and
 * BuildCloseSummary turns a session's counters into the payload used in error messages and logs.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using CalsaBex.Web.DoubaoVoice.WebProxy.Models;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Services;

/// <summary>
/// Properties are plain auto-properties with no locking, so concurrent writers to one session can
/// interleave.
/// </summary>
public class DoubaoSession
{
    public string ConnectionId { get; set; } = string.Empty;
    public string SessionId { get; set; } = string.Empty;
    public string CorrelationId { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime LastActivityAt { get; set; }
    public SessionState State { get; set; }
    public ClientConfigDto? ClientConfig { get; set; }
    public bool IsPaused { get; set; }
    public bool HasReceivedEndSignal { get; set; }
    public int AudioSegmentCount { get; set; }
    public int TotalDurationMs { get; set; }
    public int AudioSequenceNumber { get; set; }
    public DateTime? RecognitionStartTime { get; set; }
    /// <summary>
    /// This default is overwritten by SetClientConfig, which also falls back to 300 when the client
    /// sends no timeout.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 300;
    public DateTime LastHeartbeatAt { get; set; }
    public DateTime LastMessageReceivedAt { get; set; }
    public UpstreamConnectionState UpstreamState { get; set; }
    public DateTime? UpstreamReadyAt { get; set; }
    public DateTime? ReadinessDeadlineAt { get; set; }
    public string? LastReadyErrorCode { get; set; }
    public bool PendingStartRecognition { get; set; }
    public string? ProjectId { get; set; }
    public bool ClientEndedRecognition { get; set; }
    public bool SummarySent { get; set; }
    public int ClientBinaryChunks { get; set; }
    public long ClientBinaryBytes { get; set; }
    public DateTime? LastClientAudioAt { get; set; }
    public long ClientTelemetrySequence { get; set; }
    public int ClientTelemetryChunks { get; set; }
    public long ClientTelemetryBytes { get; set; }
    public int ClientFlushCount { get; set; }
    public bool TelemetryReceived { get; set; }
    public DateTime? LastClientTelemetryAt { get; set; }
    public DateTime? ClientLastChunkSentAt { get; set; }
    public bool ClientTelemetryFinalSnapshot { get; set; }
    public int UpstreamForwardChunks { get; set; }
    public long UpstreamForwardBytes { get; set; }
    public DateTime? LastUpstreamWriteAt { get; set; }
    public string? CloseReason { get; set; }
    public string? ClosePhase { get; set; }
    public string? TerminalErrorCode { get; set; }
    public string? TerminalClassification { get; set; }
    public string? LastUpstreamErrorCode { get; set; }
    public string? LastUpstreamErrorMessage { get; set; }
    public string? LastUpstreamCloseReason { get; set; }
    public bool HasFinalResult { get; set; }
    public bool HasAnyResultText { get; set; }

    public void UpdateActivity()
    {
        LastActivityAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Returns false until ResetRecognitionMetrics sets RecognitionStartTime. With a start at
    /// 10:00:00 and a 300-second timeout, it turns true only after 10:05:00, because the comparison
    /// is strict.
    /// </summary>
    public bool CheckTimeout()
    {
        if (!RecognitionStartTime.HasValue)
        {
            return false;
        }

        var elapsed = (DateTime.UtcNow - RecognitionStartTime.Value).TotalSeconds;
        return elapsed > TimeoutSeconds;
    }

    /// <summary>
    /// Clears the ready time and the last error so that the outcome of an earlier attempt does not
    /// carry into this wait.
    /// </summary>
    public void MarkUpstreamWaiting(TimeSpan timeout)
    {
        UpstreamState = UpstreamConnectionState.Waiting;
        ReadinessDeadlineAt = DateTime.UtcNow.Add(timeout);
        UpstreamReadyAt = null;
        LastReadyErrorCode = null;
        UpdateActivity();
    }

    public void MarkUpstreamReady()
    {
        UpstreamState = UpstreamConnectionState.Ready;
        UpstreamReadyAt = DateTime.UtcNow;
        LastReadyErrorCode = null;
        UpdateActivity();
    }

    public void MarkUpstreamFailure(string errorCode)
    {
        // Only the exact, case-sensitive code "UPSTREAM_CONNECT_TIMEOUT" maps to TimedOut; every
        // other code maps to Failed.
        UpstreamState = errorCode == "UPSTREAM_CONNECT_TIMEOUT"
            ? UpstreamConnectionState.TimedOut
            : UpstreamConnectionState.Failed;
        LastReadyErrorCode = errorCode;
        UpdateActivity();
    }

    /// <summary>
    /// Only a Waiting session can time out. Once Ready, Failed or TimedOut is set, this stays false
    /// even though the deadline is still stored. The clock is passed in so one reading can be used
    /// across many sessions.
    /// </summary>
    public bool HasReadinessTimedOut(DateTime utcNow)
    {
        return UpstreamState == UpstreamConnectionState.Waiting
            && ReadinessDeadlineAt.HasValue
            && utcNow > ReadinessDeadlineAt.Value;
    }

    public void QueuePendingStart()
    {
        PendingStartRecognition = true;
        UpdateActivity();
    }

    /// <summary>
    /// Unlike QueuePendingStart, this does not update LastActivityAt.
    /// </summary>
    public void ConsumePendingStart()
    {
        PendingStartRecognition = false;
    }

    /// <summary>
    /// Clears every per-recognition counter, flag and terminal field, then starts the timeout
    /// clock. Upstream readiness state, the pending-start flag, ClientConfig and IsPaused are left
    /// as they are.
    /// </summary>
    public void ResetRecognitionMetrics()
    {
        HasReceivedEndSignal = false;
        ClientEndedRecognition = false;
        SummarySent = false;
        AudioSegmentCount = 0;
        TotalDurationMs = 0;
        AudioSequenceNumber = 0;
        ClientBinaryChunks = 0;
        ClientBinaryBytes = 0;
        LastClientAudioAt = null;
        ClientTelemetrySequence = 0;
        ClientTelemetryChunks = 0;
        ClientTelemetryBytes = 0;
        ClientFlushCount = 0;
        TelemetryReceived = false;
        LastClientTelemetryAt = null;
        ClientLastChunkSentAt = null;
        ClientTelemetryFinalSnapshot = false;
        UpstreamForwardChunks = 0;
        UpstreamForwardBytes = 0;
        LastUpstreamWriteAt = null;
        CloseReason = null;
        ClosePhase = null;
        TerminalErrorCode = null;
        TerminalClassification = null;
        LastUpstreamErrorCode = null;
        LastUpstreamErrorMessage = null;
        LastUpstreamCloseReason = null;
        HasFinalResult = false;
        HasAnyResultText = false;
        RecognitionStartTime = DateTime.UtcNow;
        UpdateActivity();
    }

    /// <summary>
    /// The segment count, sequence number and chunk count always move together. byteCount and
    /// durationMs are added without any range check.
    /// </summary>
    public void RecordClientBinary(int byteCount, int durationMs)
    {
        AudioSegmentCount += 1;
        TotalDurationMs += durationMs;
        AudioSequenceNumber += 1;
        ClientBinaryChunks += 1;
        ClientBinaryBytes += byteCount;
        LastClientAudioAt = DateTime.UtcNow;
        UpdateActivity();
    }

    public void RecordTelemetry(AudioTelemetryPayload telemetry)
    {
        // Each counter keeps its maximum, so a repeated or out-of-order snapshot never lowers a
        // total. For example, 4000 bytes followed by a late 3500 stays at 4000.
        ClientTelemetrySequence = Math.Max(ClientTelemetrySequence, telemetry.Sequence);
        ClientTelemetryChunks = Math.Max(ClientTelemetryChunks, telemetry.ChunkCount);
        ClientTelemetryBytes = Math.Max(ClientTelemetryBytes, telemetry.ByteCount);
        ClientFlushCount = Math.Max(ClientFlushCount, telemetry.FlushCount);
        TelemetryReceived = true;
        // The final-snapshot flag is sticky: once any snapshot sets it, later ones cannot clear
        // it.
        ClientTelemetryFinalSnapshot |= telemetry.FinalSnapshot;
        LastClientTelemetryAt = DateTime.UtcNow;
        // RoundtripKind keeps a "Z" or offset, so ToUniversalTime converts correctly. A timestamp
        // with no zone is treated as local time. An unparseable value leaves the previous time in
        // place.
        if (!string.IsNullOrWhiteSpace(telemetry.LastChunkSentAt)
            && DateTime.TryParse(telemetry.LastChunkSentAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var lastChunkSentAt))
        {
            ClientLastChunkSentAt = lastChunkSentAt.ToUniversalTime();
        }
        // The first non-blank reason reported by the client is kept. MarkTerminal can still
        // overwrite it.
        if (!string.IsNullOrWhiteSpace(telemetry.CloseReason) && string.IsNullOrWhiteSpace(CloseReason))
        {
            CloseReason = telemetry.CloseReason;
        }
        UpdateActivity();
    }

    public void RecordUpstreamForward(int byteCount)
    {
        // Zero or negative writes are ignored completely, including the activity timestamp.
        if (byteCount <= 0)
        {
            return;
        }

        UpstreamForwardChunks += 1;
        UpstreamForwardBytes += byteCount;
        LastUpstreamWriteAt = DateTime.UtcNow;
        UpdateActivity();
    }

    public void RecordUpstreamFailure(string? errorCode, string? errorMessage, string? closeReason = null)
    {
        // Each field is replaced only by a non-blank value, so a later call with partial details
        // keeps the earlier code, message or reason.
        LastUpstreamErrorCode = string.IsNullOrWhiteSpace(errorCode) ? LastUpstreamErrorCode : errorCode;
        LastUpstreamErrorMessage = string.IsNullOrWhiteSpace(errorMessage) ? LastUpstreamErrorMessage : errorMessage;
        LastUpstreamCloseReason = string.IsNullOrWhiteSpace(closeReason) ? LastUpstreamCloseReason : closeReason;
        UpdateActivity();
    }

    public void MarkTerminal(string phase, string? closeReason = null, string? errorCode = null, string? classification = null)
    {
        // The phase is always overwritten, even with a blank value. The other three fields change
        // only when a non-blank value is given.
        ClosePhase = phase;
        if (!string.IsNullOrWhiteSpace(closeReason))
        {
            CloseReason = closeReason;
        }
        if (!string.IsNullOrWhiteSpace(errorCode))
        {
            TerminalErrorCode = errorCode;
        }
        if (!string.IsNullOrWhiteSpace(classification))
        {
            TerminalClassification = classification;
        }
        UpdateActivity();
    }

    /// <summary>
    /// Both flags only ever become true here; ResetRecognitionMetrics is what clears them.
    /// </summary>
    public void RecordResult(bool isFinal, string? text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            HasAnyResultText = true;
        }

        if (isFinal)
        {
            HasFinalResult = true;
        }

        UpdateActivity();
    }

    public bool HasAudioEvidence => ClientTelemetryBytes > 0 || ClientBinaryBytes > 0 || UpstreamForwardBytes > 0;
    public bool TelemetryMissing => !TelemetryReceived;
    /// <summary>
    /// A mismatch is either the client reporting more bytes than the proxy received, or the proxy
    /// forwarding fewer than it received. For example, 1000 bytes received and 800 forwarded counts
    /// as a mismatch, while forwarding more than was received does not. Without telemetry, only the
    /// second check applies.
    /// </summary>
    public bool HasCounterMismatch =>
        (TelemetryReceived && ClientTelemetryBytes > ClientBinaryBytes) ||
        UpstreamForwardBytes < ClientBinaryBytes;

    public string GetTransportConsistency()
    {
        // A mismatch takes priority over missing telemetry, so a session with both problems
        // reports "mismatch".
        if (HasCounterMismatch)
        {
            return "mismatch";
        }

        if (TelemetryMissing)
        {
            return "degraded";
        }

        return "consistent";
    }
}

public class DoubaoSessionManager : IDoubaoSessionManager, IDisposable
{
    /// <summary>
    /// Keyed by connection id, not session id, so each connection holds at most one session.
    /// </summary>
    private readonly ConcurrentDictionary<string, DoubaoSession> _sessions = new ConcurrentDictionary<string, DoubaoSession>();
    /// <summary>
    /// Maps connection id to session id. CreateSession, RemoveSession and Dispose keep it in step
    /// with _sessions.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _connectionToSession = new ConcurrentDictionary<string, string>();
    private readonly ILogger<DoubaoSessionManager>? _logger;
    private System.Threading.Timer? _monitoringTimer;
    private Func<string, ControlMessage, Task>? _messageSender;
    private const int MonitoringIntervalMs = 30000; // 30 seconds
    /// <summary>
    /// Given a connection id, this returns connected, status and duration. It is called only by the
    /// monitoring log.
    /// </summary>
    private Func<string, (bool IsConnected, string Status, double? DurationSeconds)>? _doubaoConnectionStatusProvider;

    public event EventHandler<SessionCreatedEventArgs>? SessionCreated;
    public event EventHandler<SessionRemovedEventArgs>? SessionRemoved;

    /// <summary>
    /// The first tick comes 30 seconds after construction and repeats on a thread-pool thread until
    /// Dispose.
    /// </summary>
    public DoubaoSessionManager(ILogger<DoubaoSessionManager>? logger = null)
    {
        _logger = logger;
        
        // Start monitoring timer
        _monitoringTimer = new System.Threading.Timer(
            _ => LogMonitoringInfo(), 
            null, 
            MonitoringIntervalMs, 
            MonitoringIntervalMs);
    }

    public void SetMessageSender(Func<string, ControlMessage, Task> sender)
    {
        _messageSender = sender;
    }

    public void SetDoubaoConnectionStatusProvider(Func<string, (bool, string, double?)> provider)
    {
        _doubaoConnectionStatusProvider = provider;
    }

    /// <summary>
    /// Calling this again for the same connection replaces the existing session without raising
    /// SessionRemoved. The session id is a dashed GUID and the correlation id is the 32-hex-digit
    /// "N" form.
    /// </summary>
    public DoubaoSession CreateSession(string connectionId)
    {
        var session = new DoubaoSession
        {
            ConnectionId = connectionId,
            SessionId = Guid.NewGuid().ToString(),
            CorrelationId = Guid.NewGuid().ToString("N"),
            CreatedAt = DateTime.UtcNow,
            LastActivityAt = DateTime.UtcNow,
            State = SessionState.Created
        };

        _sessions[connectionId] = session;
        _connectionToSession[connectionId] = session.SessionId;

        _logger?.LogInformation("=== SESSION CREATED === SessionId: {SessionId}, ConnectionId: {ConnectionId}, Current Session Count: {Count}", 
            session.SessionId, connectionId, _sessions.Count);

        // Raised synchronously after the session is stored, so handlers can already find it with
        // GetSession.
        SessionCreated?.Invoke(this, new SessionCreatedEventArgs { Session = session });

        return session;
    }

    public DoubaoSession? GetSession(string connectionId)
    {
        _sessions.TryGetValue(connectionId, out var session);
        return session;
    }

    public bool RemoveSession(string connectionId)
    {
        // Only the caller whose TryRemove succeeds logs and raises the event, so racing removals
        // produce a single SessionRemoved.
        if (_sessions.TryRemove(connectionId, out var session))
        {
            _connectionToSession.TryRemove(connectionId, out _);
            
            _logger?.LogInformation("=== SESSION REMOVED === SessionId: {SessionId}, CorrelationId: {CorrelationId}, ConnectionId: {ConnectionId}, Final State: {State}", 
                session.SessionId, session.CorrelationId, connectionId, session.State);

            SessionRemoved?.Invoke(this, new SessionRemovedEventArgs
            {
                ConnectionId = connectionId,
                SessionId = session.SessionId
            });
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// An unknown connection is ignored, and any state may follow any other; no transition is
    /// checked.
    /// </summary>
    public void UpdateSessionState(string connectionId, SessionState state)
    {
        var session = GetSession(connectionId);
        if (session != null)
        {
            var previousState = session.State;
            session.State = state;
            session.UpdateActivity();

            _logger?.LogInformation("=== STATE TRANSITION === SessionId: {SessionId}, {PreviousState} -> {NewState}", 
                session.SessionId, previousState, state);
        }
    }

    public void SetClientConfig(string connectionId, ClientConfigDto config)
    {
        var session = GetSession(connectionId);
        if (session != null)
        {
            // Validate is called before any field is stored on the session.
            config.Validate();
            var normalizedProjectId = string.IsNullOrWhiteSpace(config.ProjectId)
                ? null
                : config.ProjectId.Trim();
            // The trimmed project id, or null when blank, is written back into the caller's DTO as
            // well as the session.
            config.ProjectId = normalizedProjectId;

            session.ClientConfig = config;
            session.TimeoutSeconds = config.TimeoutSeconds ?? 300;
            session.ProjectId = normalizedProjectId;
            session.UpdateActivity();
        }
    }

    public void UpdateHeartbeat(string connectionId)
    {
        var session = GetSession(connectionId);
        if (session != null)
        {
            // Unlike most updates, this does not call UpdateActivity, so LastActivityAt stays
            // unchanged; UpdateLastMessageReceived below works the same way.
            session.LastHeartbeatAt = DateTime.UtcNow;
        }
    }

    public void UpdateLastMessageReceived(string connectionId)
    {
        var session = GetSession(connectionId);
        if (session != null)
        {
            session.LastMessageReceivedAt = DateTime.UtcNow;
        }
    }

    public async Task SendResultAsync(string connectionId, RecognitionResultDto result)
    {
        // Returns quietly when no sender is set or the connection has no session.
        if (_messageSender == null)
        {
            return;
        }

        var session = GetSession(connectionId);
        if (session == null)
        {
            return;
        }

        _logger?.LogInformation("=== [TO FRONTEND] Sending result: Text={Text}, IsFinal={IsFinal} ===", result.Text, result.IsFinal);
        var message = ControlMessage.CreateResult(result);
        
        await _messageSender(connectionId, message);
    }

    public async Task SendErrorAsync(
        string connectionId,
        string errorMessage,
        string errorCode = "",
        string? phase = null,
        string? closeReason = null,
        SessionCloseSummaryPayload? summary = null)
    {
        if (_messageSender == null)
        {
            return;
        }

        // The error is sent even with no session; the session and correlation ids are then null.
        var session = GetSession(connectionId);
        var message = ControlMessage.CreateError(
            errorMessage,
            errorCode,
            phase,
            session?.SessionId,
            session?.CorrelationId,
            closeReason,
            summary);
        
        await _messageSender(connectionId, message);
    }

    /// <summary>
    /// Timestamps use the round-trip "o" format and are null when the event never happened.
    /// </summary>
    public SessionCloseSummaryPayload BuildCloseSummary(DoubaoSession session)
    {
        return new SessionCloseSummaryPayload
        {
            SessionId = session.SessionId,
            CorrelationId = session.CorrelationId,
            Phase = session.ClosePhase,
            CloseReason = session.CloseReason,
            Classification = session.TerminalClassification,
            ErrorCode = session.TerminalErrorCode,
            HasFinalResult = session.HasFinalResult,
            TelemetryMissing = session.TelemetryMissing,
            CounterMismatch = session.HasCounterMismatch,
            TransportConsistency = session.GetTransportConsistency(),
            ClientBinaryChunks = session.ClientBinaryChunks,
            ClientBinaryBytes = session.ClientBinaryBytes,
            ClientTelemetryChunks = session.ClientTelemetryChunks,
            ClientTelemetryBytes = session.ClientTelemetryBytes,
            ClientTelemetrySequence = session.ClientTelemetrySequence,
            ClientFlushCount = session.ClientFlushCount,
            UpstreamForwardChunks = session.UpstreamForwardChunks,
            UpstreamForwardBytes = session.UpstreamForwardBytes,
            LastClientAudioAt = session.LastClientAudioAt?.ToString("o"),
            LastTelemetryAt = session.LastClientTelemetryAt?.ToString("o"),
            ClientLastChunkSentAt = session.ClientLastChunkSentAt?.ToString("o"),
            LastUpstreamWriteAt = session.LastUpstreamWriteAt?.ToString("o")
        };
    }

    public void LogSessionSummary(DoubaoSession session, string eventName)
    {
        var summary = BuildCloseSummary(session);
        _logger?.LogInformation(
            "=== {EventName} === SessionId: {SessionId}, CorrelationId: {CorrelationId}, State: {State}, Phase: {Phase}, CloseReason: {CloseReason}, Classification: {Classification}, ErrorCode: {ErrorCode}, HasFinalResult: {HasFinalResult}, TelemetryMissing: {TelemetryMissing}, CounterMismatch: {CounterMismatch}, TransportConsistency: {TransportConsistency}, ClientBinary: {ClientBinaryChunks}/{ClientBinaryBytes}, ClientTelemetry: {ClientTelemetryChunks}/{ClientTelemetryBytes}, UpstreamForward: {UpstreamForwardChunks}/{UpstreamForwardBytes}",
            eventName,
            session.SessionId,
            session.CorrelationId,
            session.State,
            summary.Phase,
            summary.CloseReason,
            summary.Classification,
            summary.ErrorCode,
            summary.HasFinalResult,
            summary.TelemetryMissing,
            summary.CounterMismatch,
            summary.TransportConsistency,
            summary.ClientBinaryChunks,
            summary.ClientBinaryBytes,
            summary.ClientTelemetryChunks,
            summary.ClientTelemetryBytes,
            summary.UpstreamForwardChunks,
            summary.UpstreamForwardBytes);
    }

    private void LogMonitoringInfo()
    {
        try
        {
            if (_sessions.IsEmpty)
            {
                return;
            }

            var now = DateTime.UtcNow;
            // A snapshot array keeps concurrent adds and removes from disturbing the grouping and
            // the loop below.
            var sessions = _sessions.Values.ToArray();
            
            // States that no session is in are missing from the dictionary, so the log reads them
            // as 0 through GetValueOrDefault.
            var summary = sessions
                .GroupBy(s => s.State)
                .ToDictionary(g => g.Key, g => g.Count());

            _logger?.LogInformation(
                "=== WebSocket Monitoring ({Timestamp}) === Total Sessions: {TotalCount} | Created: {CreatedCount} | Connecting: {ConnectingCount} | Recognizing: {RecognizingCount} | Paused: {PausedCount} | Closed: {ClosedCount} | Error: {ErrorCount}",
                now.ToString("yyyy-MM-dd HH:mm:ss UTC"),
                sessions.Length,
                summary.GetValueOrDefault(SessionState.Created, 0),
                summary.GetValueOrDefault(SessionState.Connecting, 0),
                summary.GetValueOrDefault(SessionState.Recognizing, 0),
                summary.GetValueOrDefault(SessionState.Paused, 0),
                summary.GetValueOrDefault(SessionState.Closed, 0),
                summary.GetValueOrDefault(SessionState.Error, 0));

            foreach (var session in sessions)
            {
                var duration = (now - session.CreatedAt).TotalSeconds;
                var doubaoStatus = "N/A";
                double? doubaoDuration = null;
                
                if (_doubaoConnectionStatusProvider != null)
                {
                    // The provider is called once per session, on the timer thread.
                    var (isConnected, status, dDuration) = _doubaoConnectionStatusProvider(session.ConnectionId);
                    doubaoStatus = isConnected ? status : "NotConnected";
                    doubaoDuration = dDuration;
                }
                
                _logger?.LogInformation(
                    "  Session {SessionId} | ConnectionId: {ConnectionId} | State: {State} | Duration: {Duration:F1}s | Upstream: {UpstreamState} | ClientBinary: {ClientBinaryChunks}/{ClientBinaryBytes} | ClientTelemetry: {ClientTelemetryChunks}/{ClientTelemetryBytes} | UpstreamForward: {UpstreamForwardChunks}/{UpstreamForwardBytes} | TelemetryMissing: {TelemetryMissing} | CounterMismatch: {CounterMismatch} | HasFinalResult: {HasFinalResult} | Last Activity: {LastActivity} | Doubao: {DoubaoStatus}{DoubaoDuration}",
                    session.SessionId,
                    session.ConnectionId,
                    session.State,
                    duration,
                    session.UpstreamState,
                    session.ClientBinaryChunks,
                    session.ClientBinaryBytes,
                    session.ClientTelemetryChunks,
                    session.ClientTelemetryBytes,
                    session.UpstreamForwardChunks,
                    session.UpstreamForwardBytes,
                    session.TelemetryMissing,
                    session.HasCounterMismatch,
                    session.HasFinalResult,
                    session.LastActivityAt.ToString("yyyy-MM-dd HH:mm:ss UTC"),
                    doubaoStatus,
                    doubaoDuration.HasValue ? $" ({doubaoDuration:F1}s)" : "");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error logging monitoring information");
        }
    }

    public void Dispose()
    {
        // Further callbacks are stopped before disposing. The maps are then cleared without
        // raising SessionRemoved for the sessions that were dropped.
        _monitoringTimer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        _monitoringTimer?.Dispose();
        _sessions.Clear();
        _connectionToSession.Clear();
    }
}

/// <summary>
/// Carries the live session object, not a copy, so handlers see later changes to it.
/// </summary>
public class SessionCreatedEventArgs : EventArgs
{
    public DoubaoSession Session { get; set; } = null!;
}

public class SessionRemovedEventArgs : EventArgs
{
    public string ConnectionId { get; set; } = string.Empty;
    public string SessionId { get; set; } = string.Empty;
}
