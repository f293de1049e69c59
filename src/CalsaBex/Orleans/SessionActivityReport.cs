/*
 * Carries one session's activity report: the activity flag, status, pending message count, report
 * time and an optional run start time.
 */
using CalsaBex.Models;

namespace CalsaBex.Orleans;

using global::Orleans;

[GenerateSerializer]
public sealed record SessionActivityReport(
    SessionId SessionId,
    bool IsActive,
    SessionStatus Status,
    int PendingMessageCount,
    DateTime ReportedAt,
    DateTime? RunStartedAt = null
)
{
    /// <summary>
    /// Each [Id] property takes its initial value from the matching primary-constructor parameter,
    /// so both positional construction and Create fill the serialized fields.
    /// </summary>
    [Id(0)] public SessionId SessionId { get; init; } = SessionId;
    [Id(1)] public bool IsActive { get; init; } = IsActive;
    [Id(2)] public SessionStatus Status { get; init; } = Status;
    [Id(3)] public int PendingMessageCount { get; init; } = PendingMessageCount;
    [Id(4)] public DateTime ReportedAt { get; init; } = ReportedAt;
    [Id(5)] public DateTime? RunStartedAt { get; init; } = RunStartedAt;

    /// <summary>
    /// Forwards its arguments unchanged; leaving out runStartedAt leaves RunStartedAt null.
    /// </summary>
    public static SessionActivityReport Create(
        SessionId sessionId,
        bool isActive,
        SessionStatus status,
        int pendingMessageCount,
        DateTime reportedAt,
        DateTime? runStartedAt = null)
        => new(sessionId, isActive, status, pendingMessageCount, reportedAt, runStartedAt);
}
