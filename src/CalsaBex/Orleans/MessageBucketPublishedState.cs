using CalsaBex.DomainServices;

namespace CalsaBex.Orleans;

/// <summary>
/// Immutable view of a message bucket that readers get without locking; every change publishes a
/// new instance. Create copies the collections, so later changes to the caller's lists and
/// dictionaries do not reach a published state.
/// </summary>
internal sealed class MessageBucketPublishedState(
    bool isHydrated,
    IReadOnlyDictionary<Guid, SessionMessage> messagesById,
    IReadOnlyList<Guid> orderedMessageIds,
    IReadOnlyList<SessionMessageEvent> pendingEvents,
    DateTime? lastHydratedAtUtc,
    DateTime? lastFlushAttemptedAtUtc,
    DateTime? lastFlushSucceededAtUtc,
    string? lastFlushError,
    int consecutiveFlushFailures)
{
    internal bool IsHydrated { get; } = isHydrated;
    internal IReadOnlyDictionary<Guid, SessionMessage> MessagesById { get; } = messagesById;
    internal IReadOnlyList<Guid> OrderedMessageIds { get; } = orderedMessageIds;
    internal IReadOnlyList<SessionMessageEvent> PendingEvents { get; } = pendingEvents;
    internal DateTime? LastHydratedAtUtc { get; } = lastHydratedAtUtc;
    internal DateTime? LastFlushAttemptedAtUtc { get; } = lastFlushAttemptedAtUtc;
    internal DateTime? LastFlushSucceededAtUtc { get; } = lastFlushSucceededAtUtc;
    internal string? LastFlushError { get; } = lastFlushError;
    internal int ConsecutiveFlushFailures { get; } = consecutiveFlushFailures;

    internal static MessageBucketPublishedState Create(
        bool isHydrated,
        IEnumerable<KeyValuePair<Guid, SessionMessage>> messagesById,
        IEnumerable<Guid> orderedMessageIds,
        IEnumerable<SessionMessageEvent> pendingEvents,
        DateTime? lastHydratedAtUtc,
        DateTime? lastFlushAttemptedAtUtc,
        DateTime? lastFlushSucceededAtUtc,
        string? lastFlushError,
        int consecutiveFlushFailures)
    {
        return new MessageBucketPublishedState(
            isHydrated,
            new Dictionary<Guid, SessionMessage>(messagesById),
            orderedMessageIds.ToList(),
            pendingEvents.ToList(),
            lastHydratedAtUtc,
            lastFlushAttemptedAtUtc,
            lastFlushSucceededAtUtc,
            lastFlushError,
            consecutiveFlushFailures);
    }

    /// <summary>
    /// Shared instance of a bucket that was never hydrated and has nothing pending.
    /// </summary>
    internal static MessageBucketPublishedState Empty { get; } = Create(
        false,
        new Dictionary<Guid, SessionMessage>(),
        Array.Empty<Guid>(),
        Array.Empty<SessionMessageEvent>(),
        null,
        null,
        null,
        null,
        0);
}
