using CalsaBex.DomainServices;

namespace CalsaBex.Models;

/// <summary>
/// Derives a session's runtime view from its stored status: whether a run is in motion, whether it waits for the
/// user, and the status it waits from.
/// </summary>
public static class SessionRuntimeState
{
    /// <summary>The statuses a run passes through while it works; a session rests in every other status.</summary>
    public static bool IsTransient(SessionStatus status)
        => status is SessionStatus.Executing
            or SessionStatus.Openspecing
            or SessionStatus.Optimizing
            or SessionStatus.Archiving;

    public static bool IsWaitingForReply(SessionStatus status) => status == SessionStatus.WaitingForReply;

    /// <summary>
    /// The summary reports a session as active while its active flag is set and its status is transient, so a
    /// flag left set on a resting (or waiting) session does not count.
    /// </summary>
    public static bool IsActiveForSummary(bool isActive, SessionStatus status) => isActive && IsTransient(status);

    public static bool IsActiveForSummary(this Session session) => IsActiveForSummary(session.IsActive, session.Status);

    /// <summary>The status a waiting session returns to; null when the session is not waiting or none is stored.</summary>
    public static SessionStatus? ResolvePreviousStatusForResponse(Session session)
        => IsWaitingForReply(session.Status) && session.TryGetWaitingOrigin(out var origin) ? origin : null;
}
