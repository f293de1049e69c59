using CalsaBex.Web.DoubaoVoice.WebProxy.Models;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Services;

/// <summary>
/// Holds the state of every voice proxy connection, keyed by connection id, and sends control
/// messages to the clients through the sender the WebSocket handler sets.
/// </summary>
public interface IDoubaoSessionManager
{
    event EventHandler<SessionCreatedEventArgs>? SessionCreated;

    event EventHandler<SessionRemovedEventArgs>? SessionRemoved;

    void SetMessageSender(Func<string, ControlMessage, Task> sender);

    void SetDoubaoConnectionStatusProvider(Func<string, (bool, string, double?)> provider);

    DoubaoSession CreateSession(string connectionId);

    DoubaoSession? GetSession(string connectionId);

    bool RemoveSession(string connectionId);

    void UpdateSessionState(string connectionId, SessionState state);

    void SetClientConfig(string connectionId, ClientConfigDto config);

    void UpdateHeartbeat(string connectionId);

    void UpdateLastMessageReceived(string connectionId);

    Task SendResultAsync(string connectionId, RecognitionResultDto result);

    Task SendErrorAsync(
        string connectionId,
        string errorMessage,
        string errorCode = "",
        string? phase = null,
        string? closeReason = null,
        SessionCloseSummaryPayload? summary = null);

    SessionCloseSummaryPayload BuildCloseSummary(DoubaoSession session);

    void LogSessionSummary(DoubaoSession session, string eventName);
}
