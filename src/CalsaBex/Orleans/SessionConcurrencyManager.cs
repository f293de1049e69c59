using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// The silo-wide count of sessions that are running a message, held against the effective
/// concurrency limit (licensed limit plus any active overclock). A session counts once however
/// often it activates; the limit in force is the one most recently passed to Initialize.
/// </summary>
internal static class SessionConcurrencyManager
{
    private static readonly object Gate = new();
    private static readonly HashSet<SessionId> ActiveSessions = [];
    private static int _maxLimit;

    internal static void Initialize(int maxLimit)
    {
        lock (Gate)
        {
            _maxLimit = Math.Max(0, maxLimit);
        }
    }

    /// <summary>
    /// Takes a slot for the session, or refuses when every slot is held by other sessions. A
    /// session that already holds a slot is allowed again without taking a second one.
    /// </summary>
    internal static SessionActivationResult TryActivateSession(SessionId sessionId)
    {
        lock (Gate)
        {
            if (ActiveSessions.Contains(sessionId))
            {
                return new SessionActivationResult(true, ActiveSessions.Count, _maxLimit, "already-active");
            }

            if (ActiveSessions.Count >= _maxLimit)
            {
                return new SessionActivationResult(false, ActiveSessions.Count, _maxLimit, "limit-reached");
            }

            ActiveSessions.Add(sessionId);
            return new SessionActivationResult(true, ActiveSessions.Count, _maxLimit, null);
        }
    }

    /// <summary>
    /// Frees the session's slot; a session without one is left as it is.
    /// </summary>
    internal static void DeactivateSession(SessionId sessionId)
    {
        lock (Gate)
        {
            ActiveSessions.Remove(sessionId);
        }
    }

    internal static int GetActiveSessionCount()
    {
        lock (Gate)
        {
            return ActiveSessions.Count;
        }
    }
}

internal readonly record struct SessionActivationResult(
    bool Allowed,
    int CurrentActiveCount,
    int MaxLimit,
    string? Reason);
