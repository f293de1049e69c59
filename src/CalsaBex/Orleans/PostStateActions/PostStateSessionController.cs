using CalsaBex.Application.Contracts.PostStateActions;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Orleans.PostStateActions;

/// <summary>
/// What a post-state action reports back to the dispatcher.
/// </summary>
public sealed record PostStateActionResult(PostStateActionOutcome Outcome, string? Detail = null)
{
    /// <summary>
    /// Of the three outcomes, only a success can stop the dispatcher after a terminal action.
    /// </summary>
    public static PostStateActionResult Succeeded() => new(PostStateActionOutcome.Succeeded);

    /// <summary>
    /// The reason becomes the logged detail.
    /// </summary>
    public static PostStateActionResult Skipped(string reason) => new(PostStateActionOutcome.Skipped, reason);

    /// <summary>
    /// For thrown exceptions, the dispatcher passes the exception message as the error text.
    /// </summary>
    public static PostStateActionResult Failed(string error) => new(PostStateActionOutcome.Failed, error);
}

/// <summary>
/// The session copy a host exposes through
/// <see cref="ISessionActionHost.GetSnapshotAsync"/>.
/// </summary>
public sealed record PostStateSessionSnapshot(Session Session, bool HasPendingMessages);

/// <summary>
/// Status is the state that was reached; the dispatcher only runs actions when Outcome is Completed
/// or None, and uses RunId to claim each rule once per run.
/// </summary>
public sealed record SessionStateReachedEvent(
    SessionId SessionId,
    SessionType SessionType,
    SessionStatus PreviousStatus,
    SessionStatus Status,
    RunOutcome Outcome,
    string? RunId,
    string? Source);
