/*
 * Builds normalized write models for the history timeline and for global counters. Both factories
 * trim their required strings and convert timestamps to UTC, using the current time when none is
 * given. The timeline factory also turns blank optional strings into null.
 */
namespace CalsaBex.DomainServices;

public static class SystemHistoryFactory
{
    public static HistoricalTimelineEventWriteModel CreateTimelineEvent(
        string entityType,
        string entityId,
        string code,
        string dedupeKey,
        object? metadata = null,
        DateTime? occurredAtUtc = null,
        string? projectId = null,
        string? sessionId = null,
        string? source = null,
        string? actorId = null,
        string? correlationId = null,
        string? eventId = null)
    {
        // Trim is called on entityType, entityId, code and dedupeKey without a null check, so a
        // null argument throws NullReferenceException.
        var normalizedOccurredAtUtc = NormalizeTimestamp(occurredAtUtc ?? DateTime.UtcNow);
        // A blank eventId gets a fresh Guid in "N" form, which is 32 hex digits with no hyphens.
        // CreatedAtUtc is always the current time, independent of OccurredAtUtc.
        return new HistoricalTimelineEventWriteModel
        {
            EventId = string.IsNullOrWhiteSpace(eventId)
                ? Guid.NewGuid().ToString("N")
                : eventId.Trim(),
            DedupeKey = dedupeKey.Trim(),
            OccurredAtUtc = normalizedOccurredAtUtc,
            CreatedAtUtc = DateTime.UtcNow,
            EntityType = entityType.Trim(),
            EntityId = entityId.Trim(),
            ScopeProjectId = NormalizeOptional(projectId),
            ScopeSessionId = NormalizeOptional(sessionId),
            Code = code.Trim(),
            MetadataJson = HistoricalTimelineJson.Serialize(metadata),
            Source = NormalizeOptional(source),
            ActorId = NormalizeOptional(actorId),
            CorrelationId = NormalizeOptional(correlationId)
        };
    }

    public static GlobalCounterMutation CreateCounterMutation(
        string metric,
        long delta,
        string dedupeKey,
        DateTime? occurredAtUtc = null)
    {
        // Negative deltas are clamped to zero: a delta of -5 is recorded as 0, while 3 stays 3.
        return new GlobalCounterMutation
        {
            Metric = metric.Trim(),
            Delta = Math.Max(0, delta),
            DedupeKey = dedupeKey.Trim(),
            OccurredAtUtc = NormalizeTimestamp(occurredAtUtc ?? DateTime.UtcNow)
        };
    }

    private static string? NormalizeOptional(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Utc values pass through unchanged. Local and Unspecified values go through ToUniversalTime,
    /// which treats Unspecified as local time, so an Unspecified 12:00 on a UTC+8 machine becomes
    /// 04:00 UTC.
    /// </summary>
    private static DateTime NormalizeTimestamp(DateTime value) =>
        value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
}
