namespace CalsaBex.Orleans.Models;

/// <summary>
/// Scheduled-message quotas and validation.
/// </summary>
public static class ScheduledMessagePolicy
{
    /// <summary>
    /// The furthest ahead a message may be scheduled; anything beyond is rejected with
    /// <see cref="ScheduledMessageViolation.BeyondHorizon"/>.
    /// </summary>
    public static readonly TimeSpan MaxHorizon = TimeSpan.FromDays(7);

    /// <summary>
    /// Maximum scheduled messages per session.
    /// </summary>
    public const int MaxPerSession = 20;

    /// <summary>
    /// Validates a new scheduled message. <paramref name="dueAtUtc"/> must be UTC — a
    /// local or unspecified Kind is rejected rather than silently reinterpreted.
    /// </summary>
    /// <param name="content">The message text.</param>
    /// <param name="hasAttachments">Whether image references accompany the message.</param>
    /// <param name="dueAtUtc">The requested fire time (UTC).</param>
    /// <param name="nowUtc">The current time (UTC).</param>
    /// <param name="scheduledCount">Scheduled messages already on the session.</param>
    /// <returns>The violation, or <c>null</c> when the request is acceptable.</returns>
    public static ScheduledMessageViolation? Validate(
        string content,
        bool hasAttachments,
        DateTime dueAtUtc,
        DateTime nowUtc,
        int scheduledCount)
    {
        // Attachments alone are enough, so a message with only images and no text is still
        // accepted.
        if (string.IsNullOrWhiteSpace(content) && !hasAttachments)
        {
            return ScheduledMessageViolation.EmptyContent;
        }

        // The Kind check runs before any comparison, because a Local or Unspecified value would
        // otherwise be compared with nowUtc as if it were UTC.
        if (dueAtUtc.Kind != DateTimeKind.Utc)
        {
            return ScheduledMessageViolation.DueTimeNotUtc;
        }

        // A due time equal to now counts as already due and is rejected.
        if (dueAtUtc <= nowUtc)
        {
            return ScheduledMessageViolation.DueTimeNotInFuture;
        }

        // The horizon is inclusive: exactly seven days ahead passes, while seven days plus one
        // tick fails.
        if (dueAtUtc - nowUtc > MaxHorizon)
        {
            return ScheduledMessageViolation.BeyondHorizon;
        }

        // The count is the number already stored, so the 20th message is accepted (19 < 20) and
        // the 21st is rejected.
        if (scheduledCount >= MaxPerSession)
        {
            return ScheduledMessageViolation.LimitReached;
        }

        // The checks run in a fixed order and only the first failure is returned, so the result
        // always names a single violation.
        return null;
    }

    /// <summary>
    /// Reports whether a scheduled message carries image references in its
    /// <c>chatImageRefs</c> metadata entry.
    /// </summary>
    public static bool HasImageReferences(IReadOnlyDictionary<string, string>? metadata) =>
        metadata?.TryGetValue("chatImageRefs", out var raw) == true &&
        !string.IsNullOrWhiteSpace(raw) &&
        raw.Trim() != "[]";
}
