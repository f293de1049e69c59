/*
 * Keeps one session's message history in memory as an Orleans grain, loaded lazily from the
 * database and changed through events that are also queued for batch persistence. Every read and
 * write first awaits hydration, then works on a state object read by reference; changes build a
 * fresh copy and swap it in, so a state already read is not changed underneath its reader. Each
 * applied event is appended to a pending list. A repeating timer, re-armed to fire at once when
 * the list reaches the threshold, writes that list in a batch. Deactivation stops the timer, makes
 * a final flush attempt and forgets the session's process-wide hydration marker.
 */
using System.Collections.Concurrent;
using CalsaBex.DomainServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Orleans;

internal sealed class MessageBucketGrain(
    ILogger<MessageBucketGrain> logger,
    IRootServiceProvider rootServiceProvider,
    Func<SessionId>? sessionIdAccessor = null) : Grain, IMessageBucketGrain
{
    /// <summary>
    /// Pending-event count at which a write re-arms the timer with zero delay, so a batch is
    /// written without waiting out the interval.
    /// </summary>
    internal const int FlushThreshold = 20;
    /// <summary>
    /// Period of the repeating flush timer; also its first delay when armed on activation.
    /// </summary>
    internal static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Process-wide set of session ids hydrated at least once, shared by all activations in this
    /// process. It only feeds the priorProcessCacheWarm log field; the byte value is unused.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> HydratedSessionKeys =
        new(StringComparer.Ordinal);

    private MessageBucketPublishedState _publishedState = MessageBucketPublishedState.Empty;
    /// <summary>
    /// In-flight hydration shared by concurrent callers; it is cleared once the starting caller's
    /// await finishes, and later calls then see IsHydrated instead.
    /// </summary>
    private Task<bool>? _hydrateTask;
    private IGrainTimer? _flushTimer;
    /// <summary>
    /// 0 or 1 flag taken by compare-exchange so only one flush runs at a time.
    /// </summary>
    private int _flushInProgress;

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // The first timer tick comes one interval after activation, even if nothing has been
        // appended yet; an empty pending list makes that tick a no-op.
        ArmFlushTimer(FlushInterval);
        await base.OnActivateAsync(cancellationToken);
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // Stops the timer before the final flush so a tick cannot start a second flush alongside
        // it.
        _flushTimer?.Dispose();

        try
        {
            await FlushInternalAsync(cancellationToken, isDeactivationFlush: true);
        }
        catch (Exception exception)
        {
            // Errors are logged and not rethrown so deactivation still completes; unflushed events
            // stay only in this activation's memory and are dropped with it.
            logger.LogError(
                exception,
                "Final message bucket flush failed for session {SessionId}; SQLite persisted state remains the recovery baseline",
                GetSessionId());
        }
        finally
        {
            // Runs whether or not the flush failed, so the next activation of this session logs
            // that it found no prior warm hydration.
            HydratedSessionKeys.TryRemove(GetSessionId().Value, out _);
        }

        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    public async Task<List<SessionMessageSnapshot>> GetMessagesAsync()
    {
        // True only when this call did the database load, which picks the source label in the log.
        var loadedFromStore = await EnsureHydratedAsync();
        var publishedState = GetPublishedState();
        // Returned in sorted order; each entry is a fresh snapshot built from the stored message.
        var snapshots = SnapshotMessages(publishedState);
        logger.LogInformation(
            "Serving message bucket history for session {SessionId} from {MessageSource}; messageCount {MessageCount}, pendingEventCount {PendingEventCount}, lastHydratedAtUtc {LastHydratedAtUtc}",
            GetSessionId(),
            loadedFromStore ? "persistent-store" : "in-memory-cache",
            snapshots.Count,
            publishedState.PendingEvents.Count,
            publishedState.LastHydratedAtUtc?.ToString("o"));
        return snapshots;
    }

    public async Task<SessionMessageSnapshot?> GetMessageAsync(Guid messageId)
    {
        var loadedFromStore = await EnsureHydratedAsync();
        var publishedState = GetPublishedState();
        // An unknown id yields null rather than an exception.
        SessionMessageSnapshot? snapshot = publishedState.MessagesById.TryGetValue(messageId, out var message)
            ? SessionMessageSnapshot.FromSessionMessage(message)
            : null;
        logger.LogInformation(
            "Serving message {MessageId} for session {SessionId} from {MessageSource}; found {MessageFound}, pendingEventCount {PendingEventCount}, lastHydratedAtUtc {LastHydratedAtUtc}",
            messageId,
            GetSessionId(),
            loadedFromStore ? "persistent-store" : "in-memory-cache",
            snapshot is not null,
            publishedState.PendingEvents.Count,
            publishedState.LastHydratedAtUtc?.ToString("o"));
        return snapshot;
    }

    public async Task<SessionMessageSnapshot> AppendEventAsync(SessionMessageEvent @event)
    {
        ArgumentNullException.ThrowIfNull(@event);

        await EnsureHydratedAsync();

        var currentState = GetPublishedState();
        // The applied message comes back from the apply step. Metadata updates and deletes of
        // unknown ids, and every delete, produce null here despite the non-nullable type.
        var nextState = BuildNextState(currentState, @event, out var appliedMessage);
        PublishState(nextState);

        // Uses the newly built state's count, which includes the event just appended. For example,
        // the twentieth pending event makes the count 20, and the timer fires immediately.
        if (nextState.PendingEvents.Count >= FlushThreshold)
        {
            ArmFlushTimer(TimeSpan.Zero);
        }

        return appliedMessage;
    }

    public async Task<bool> UpdateMessageMetadataAsync(Guid messageId, string metadataJson)
    {
        // Rejects null, empty and whitespace-only JSON before any state is read.
        ArgumentException.ThrowIfNullOrWhiteSpace(metadataJson);

        await EnsureHydratedAsync();

        var currentState = GetPublishedState();
        // An unknown id returns false without queuing any event, so nothing is persisted for it.
        if (!currentState.MessagesById.ContainsKey(messageId))
        {
            return false;
        }

        var metadataEvent = new MetadataUpdatedEvent
        {
            EventId = Guid.NewGuid(),
            SessionId = GetSessionId(),
            MessageId = messageId,
            Timestamp = DateTimeOffset.UtcNow,
            MetadataJson = metadataJson
        };

        PublishState(BuildNextState(currentState, metadataEvent, out _));
        // Reads the state just published, so the count includes this metadata event.
        if (GetPublishedState().PendingEvents.Count >= FlushThreshold)
        {
            ArmFlushTimer(TimeSpan.Zero);
        }

        return true;
    }

    public async Task<bool> DeleteMessageAsync(Guid messageId)
    {
        await EnsureHydratedAsync();

        var currentState = GetPublishedState();
        // As with metadata updates, deleting an unknown id queues nothing and returns false.
        if (!currentState.MessagesById.ContainsKey(messageId))
        {
            return false;
        }

        var deleteEvent = new MessageDeletedEvent
        {
            EventId = Guid.NewGuid(),
            SessionId = GetSessionId(),
            MessageId = messageId,
            Timestamp = DateTimeOffset.UtcNow
        };

        PublishState(BuildNextState(currentState, deleteEvent, out _));
        if (GetPublishedState().PendingEvents.Count >= FlushThreshold)
        {
            ArmFlushTimer(TimeSpan.Zero);
        }

        return true;
    }

    public Task FlushAsync()
    {
        // If another flush is already running, this returns right away without waiting for it, so
        // completion does not promise that every pending event is stored.
        return FlushInternalAsync();
    }

    public Task RetryFlushAsync()
    {
        // Same path as FlushAsync; a failure rethrows to the caller after the failure count is
        // raised.
        return FlushInternalAsync();
    }

    public Task EnsureActivatedAsync()
    {
        // Does nothing itself; calling it makes Orleans activate the grain, which runs
        // OnActivateAsync and arms the timer.
        return Task.CompletedTask;
    }

    public Task<MessageBucketGrainStatus> GetStatusAsync()
    {
        // Reports the current state without hydrating first, so an unloaded grain reports
        // IsHydrated false and zero messages.
        var publishedState = GetPublishedState();
        return Task.FromResult(new MessageBucketGrainStatus
        {
            IsHydrated = publishedState.IsHydrated,
            MessageCount = publishedState.MessagesById.Count,
            PendingEventCount = publishedState.PendingEvents.Count,
            FlushThreshold = FlushThreshold,
            HasFlushFailure = !string.IsNullOrWhiteSpace(publishedState.LastFlushError),
            ConsecutiveFlushFailures = publishedState.ConsecutiveFlushFailures,
            LastHydratedAtUtc = publishedState.LastHydratedAtUtc,
            LastFlushAttemptedAtUtc = publishedState.LastFlushAttemptedAtUtc,
            LastFlushSucceededAtUtc = publishedState.LastFlushSucceededAtUtc,
            LastFlushError = publishedState.LastFlushError
        });
    }

    /// <summary>
    /// Returns true only for the caller whose own task did the load; callers that found the grain
    /// hydrated, or awaited someone else's load, get false.
    /// </summary>
    private async Task<bool> EnsureHydratedAsync(CancellationToken cancellationToken = default)
    {
        var publishedState = GetPublishedState();
        if (publishedState.IsHydrated)
        {
            return false;
        }

        // Another caller's load is already running, so await it instead of starting a second load.
        var hydrateTask = Volatile.Read(ref _hydrateTask);
        if (hydrateTask is not null)
        {
            await hydrateTask;
            return false;
        }

        var newHydrateTask = HydrateCoreAsync(cancellationToken);
        // The compare-exchange installs this task only if the slot is still empty; if another
        // caller won the slot first, their task is awaited.
        hydrateTask = Interlocked.CompareExchange(ref _hydrateTask, newHydrateTask, null);
        if (hydrateTask is not null)
        {
            await hydrateTask;
            return false;
        }

        try
        {
            return await newHydrateTask;
        }
        finally
        {
            // Clears the slot only if it still holds this task. If loading threw, the slot is
            // emptied, so a later call tries again.
            Interlocked.CompareExchange(ref _hydrateTask, null, newHydrateTask);
        }
    }

    private async Task<bool> HydrateCoreAsync(CancellationToken cancellationToken)
    {
        var sessionId = GetSessionId();
        // Loads the stored messages inside a unit of work resolved from the root service provider,
        // since the grain does not hold a database scope of its own.
        List<SessionMessage> storedMessages = await rootServiceProvider.RunInUoWAsync<MessageBucketGrainDbService, List<SessionMessage>>(
            dbService => dbService.LoadMessagesAsync(sessionId, cancellationToken));

        var messagesById = new Dictionary<Guid, SessionMessage>();
        var orderedMessageIds = new List<Guid>();
        foreach (var message in storedMessages)
        {
            // Each stored message is cloned, so the grain's state does not hold the instances the
            // database service returned.
            var clone = CloneMessage(message);
            messagesById[clone.Id] = clone;
            orderedMessageIds.Add(clone.Id);
        }

        // The loaded order is replaced by the timestamp, then creation time, then id ordering used
        // everywhere else.
        SortMessageIds(messagesById, orderedMessageIds);
        var hydratedAtUtc = DateTime.UtcNow;
        var currentState = GetPublishedState();
        // Carries over the pending events and flush bookkeeping from the current state, so
        // hydration replaces only the message set and its order.
        PublishState(MessageBucketPublishedState.Create(
            isHydrated: true,
            messagesById,
            orderedMessageIds,
            currentState.PendingEvents,
            hydratedAtUtc,
            currentState.LastFlushAttemptedAtUtc,
            currentState.LastFlushSucceededAtUtc,
            currentState.LastFlushError,
            currentState.ConsecutiveFlushFailures));
        // TryAdd fails when this session was already marked in this process, which is then logged
        // as a warm prior hydration.
        var hadPriorInMemoryHydration = !HydratedSessionKeys.TryAdd(sessionId.Value, 0);

        logger.LogInformation(
            "Hydrated message bucket for session {SessionId} from persistent-store with {MessageCount} messages; priorProcessCacheWarm {HadPriorInMemoryHydrationInCurrentProcess}",
            sessionId,
            messagesById.Count,
            hadPriorInMemoryHydration);
        return true;
    }

    private MessageBucketPublishedState BuildNextState(
        MessageBucketPublishedState currentState,
        SessionMessageEvent @event,
        out SessionMessageSnapshot appliedMessage)
    {
        // Copies the dictionary and clones every message so the currently published state stays
        // untouched while the next one is built.
        var messagesById = currentState.MessagesById.ToDictionary(
            pair => pair.Key,
            pair => CloneMessage(pair.Value));
        var orderedMessageIds = currentState.OrderedMessageIds.ToList();
        var pendingEvents = currentState.PendingEvents
            .Select(CloneEvent)
            .ToList();
        // The event is queued before it is applied, so an event whose target message is missing is
        // still queued for persistence.
        pendingEvents.Add(CloneEvent(@event));

        SessionMessageSnapshot? nextAppliedMessage = @event switch
        {
            MessageCreatedEvent createdEvent => ApplyCreatedEvent(createdEvent, messagesById, orderedMessageIds),
            MetadataUpdatedEvent metadataEvent => ApplyMetadataUpdatedEvent(metadataEvent, messagesById),
            MessageDeletedEvent deletedEvent => ApplyDeletedEvent(deletedEvent, messagesById, orderedMessageIds),
            _ => throw new NotSupportedException($"Unsupported session message event '{@event.GetType().Name}'.")
        };

        // The null-forgiving operator passes on whatever the apply step returned, including the
        // nulls from metadata updates of missing messages and from deletes.
        appliedMessage = nextAppliedMessage!;
        return MessageBucketPublishedState.Create(
            currentState.IsHydrated,
            messagesById,
            orderedMessageIds,
            pendingEvents,
            currentState.LastHydratedAtUtc,
            currentState.LastFlushAttemptedAtUtc,
            currentState.LastFlushSucceededAtUtc,
            currentState.LastFlushError,
            currentState.ConsecutiveFlushFailures);
    }

    private SessionMessageSnapshot ApplyCreatedEvent(
        MessageCreatedEvent @event,
        Dictionary<Guid, SessionMessage> messagesById,
        List<Guid> orderedMessageIds)
    {
        // A create replaces any existing message with the same id, which makes re-applying a
        // create an overwrite and not a duplicate.
        var message = @event.Message.ToSessionMessage();
        messagesById[message.Id] = message;

        // Linear check that keeps the id list free of duplicates when a create is re-applied.
        if (!orderedMessageIds.Contains(message.Id))
        {
            orderedMessageIds.Add(message.Id);
        }

        // Re-sorts the whole list after each create. For example, a message stamped earlier than
        // the last one moves ahead of it instead of staying at the end.
        SortMessageIds(messagesById, orderedMessageIds);

        return SessionMessageSnapshot.FromSessionMessage(message);
    }

    private SessionMessageSnapshot ApplyMetadataUpdatedEvent(
        MetadataUpdatedEvent @event,
        Dictionary<Guid, SessionMessage> messagesById)
    {
        if (!messagesById.TryGetValue(@event.MessageId, out var existingMessage))
        {
            return null!;
        }

        // Metadata is written to a clone, and the clone replaces the dictionary entry; the copy
        // made by BuildNextState is not edited in place.
        var updatedMessage = CloneMessage(existingMessage);
        foreach (var (key, value) in @event.Metadata)
        {
            updatedMessage.SetStructuredMetadata(key, value);
        }

        messagesById[@event.MessageId] = updatedMessage;
        return SessionMessageSnapshot.FromSessionMessage(updatedMessage);
    }

    private SessionMessageSnapshot ApplyDeletedEvent(
        MessageDeletedEvent @event,
        Dictionary<Guid, SessionMessage> messagesById,
        List<Guid> orderedMessageIds)
    {
        // Removal from the dictionary decides existence; the id list is only touched when the
        // message was present.
        if (!messagesById.Remove(@event.MessageId))
        {
            return null!;
        }

        orderedMessageIds.Remove(@event.MessageId);
        return null!;
    }

    private async Task FlushInternalAsync(
        CancellationToken cancellationToken = default,
        bool isDeactivationFlush = false)
    {
        // Gives up at once when the flag is already 1, and does nothing else, so overlapping calls
        // do not write the same batch twice.
        if (Interlocked.CompareExchange(ref _flushInProgress, 1, 0) != 0)
        {
            return;
        }

        List<SessionMessageEvent>? snapshot = null;
        DateTime? attemptedAtUtc = null;

        try
        {
            var publishedState = GetPublishedState();
            if (publishedState.PendingEvents.Count == 0)
            {
                return;
            }

            attemptedAtUtc = DateTime.UtcNow;
            // Cloned list of the events this attempt will write; events appended while the write
            // is awaited are not in it.
            snapshot = publishedState.PendingEvents.Select(CloneEvent).ToList();
            // Records the attempt time before the database call, so the status shows an attempt in
            // progress even if the call hangs.
            PublishState(MessageBucketPublishedState.Create(
                publishedState.IsHydrated,
                publishedState.MessagesById,
                publishedState.OrderedMessageIds,
                publishedState.PendingEvents,
                publishedState.LastHydratedAtUtc,
                attemptedAtUtc,
                publishedState.LastFlushSucceededAtUtc,
                publishedState.LastFlushError,
                publishedState.ConsecutiveFlushFailures));

            var result = await rootServiceProvider.RunInUoWAsync<MessageBucketGrainDbService, SessionMessageBatchAppendResult>(
                dbService => dbService.AppendEventsBatchAsync(snapshot, cancellationToken));

            // Removes only the events that were written, by event id, from the state as it is now,
            // not as it was when the flush started. For example, 20 written while 3 more were
            // appended leaves 3 pending.
            var flushedEventIds = new HashSet<Guid>(snapshot.Select(item => item.EventId));
            var currentState = GetPublishedState();
            var remainingPendingEvents = currentState.PendingEvents
                .Where(item => !flushedEventIds.Contains(item.EventId))
                .ToList();

            var flushSucceededAtUtc = DateTime.UtcNow;
            // On success the error is cleared and the consecutive-failure count returns to zero.
            PublishState(MessageBucketPublishedState.Create(
                currentState.IsHydrated,
                currentState.MessagesById,
                currentState.OrderedMessageIds,
                remainingPendingEvents,
                currentState.LastHydratedAtUtc,
                attemptedAtUtc,
                flushSucceededAtUtc,
                lastFlushError: null,
                consecutiveFlushFailures: 0));
            logger.LogInformation(
                "Flushed message bucket batch for session {SessionId}: requested {RequestedCount}, inserted {InsertedCount}, duplicate {DuplicateCount}, pending {PendingCount}",
                GetSessionId(),
                result.RequestedCount,
                result.InsertedCount,
                result.DuplicateCount,
                remainingPendingEvents.Count);
        }
        catch (Exception exception)
        {
            var currentState = GetPublishedState();
            // Keeps every pending event for the next tick or retry. The attempt time falls back to
            // the previous attempt and then to now, in case the failure came before the time was
            // taken.
            PublishState(MessageBucketPublishedState.Create(
                currentState.IsHydrated,
                currentState.MessagesById,
                currentState.OrderedMessageIds,
                currentState.PendingEvents,
                currentState.LastHydratedAtUtc,
                attemptedAtUtc ?? currentState.LastFlushAttemptedAtUtc ?? DateTime.UtcNow,
                currentState.LastFlushSucceededAtUtc,
                exception.Message,
                currentState.ConsecutiveFlushFailures + 1));
            logger.LogError(
                exception,
                "Message bucket flush failed for session {SessionId}; pending events {PendingCount}, deactivationFlush {IsDeactivationFlush}, consecutiveFailures {FailureCount}",
                GetSessionId(),
                currentState.PendingEvents.Count,
                isDeactivationFlush,
                currentState.ConsecutiveFlushFailures + 1);
            // Rethrows after recording, so an explicit flush or retry sees the failure and the
            // deactivation path logs it.
            throw;
        }
        finally
        {
            // Resets the flag on every path, including the empty-list return and the rethrow, so a
            // failure does not block later flushes.
            Interlocked.Exchange(ref _flushInProgress, 0);
        }
    }

    private Task OnFlushTimerAsync(CancellationToken cancellationToken)
    {
        // The timer's cancellation token is passed on to the database call.
        return FlushInternalAsync(cancellationToken);
    }

    private void ArmFlushTimer(TimeSpan dueTime)
    {
        // Disposes the previous timer so that only one timer per activation exists; re-arming with
        // zero delay keeps the same period afterward.
        _flushTimer?.Dispose();
        _flushTimer = this.RegisterGrainTimer(
            OnFlushTimerAsync,
            dueTime,
            FlushInterval);
    }

    private List<SessionMessageSnapshot> SnapshotMessages(MessageBucketPublishedState publishedState)
    {
        // Skips ids whose message is not in the dictionary, so an order list that lags behind the
        // dictionary cannot cause a lookup failure.
        return publishedState.OrderedMessageIds
            .Where(publishedState.MessagesById.ContainsKey)
            .Select(messageId => SessionMessageSnapshot.FromSessionMessage(publishedState.MessagesById[messageId]))
            .ToList();
    }

    private static void SortMessageIds(
        IReadOnlyDictionary<Guid, SessionMessage> messagesById,
        List<Guid> orderedMessageIds)
    {
        orderedMessageIds.Sort((leftId, rightId) => CompareMessageOrder(messagesById, leftId, rightId));
    }

    /// <summary>
    /// Three-level ordering: Timestamp, then CreationTime with null ranked before any value by
    /// Nullable.Compare, then Guid order as a tiebreak. For example, two messages with the same
    /// timestamp, one with a null creation time, put the null one first.
    /// </summary>
    private static int CompareMessageOrder(
        IReadOnlyDictionary<Guid, SessionMessage> messagesById,
        Guid leftId,
        Guid rightId)
    {
        // Both ids must be in the dictionary; every caller sorts a list built from that
        // dictionary's keys.
        var left = messagesById[leftId];
        var right = messagesById[rightId];

        var timestampComparison = left.Timestamp.CompareTo(right.Timestamp);
        if (timestampComparison != 0)
        {
            return timestampComparison;
        }

        var creationTimeComparison = Nullable.Compare<DateTime>(left.CreationTime, right.CreationTime);
        if (creationTimeComparison != 0)
        {
            return creationTimeComparison;
        }

        return left.Id.CompareTo(right.Id);
    }

    private SessionId GetSessionId()
    {
        // An injected accessor, when given, overrides the grain's string primary key as the
        // session id.
        return sessionIdAccessor?.Invoke() ?? SessionId.From(this.GetPrimaryKeyString());
    }

    private MessageBucketPublishedState GetPublishedState()
    {
        // Volatile read paired with the write in PublishState, so a reader gets a fully built
        // state object.
        return Volatile.Read(ref _publishedState);
    }

    private void PublishState(MessageBucketPublishedState nextState)
    {
        Volatile.Write(ref _publishedState, nextState);
    }

    /// <summary>
    /// Rebuilds each known event type field by field; a created event's message is copied by
    /// converting to a session message and back. An unknown event type throws, so a new event type
    /// needs a case here and in BuildNextState.
    /// </summary>
    internal static SessionMessageEvent CloneEvent(SessionMessageEvent @event)
    {
        return @event switch
        {
            MessageCreatedEvent createdEvent => new MessageCreatedEvent
            {
                EventId = createdEvent.EventId,
                SessionId = createdEvent.SessionId,
                MessageId = createdEvent.MessageId,
                Timestamp = createdEvent.Timestamp,
                Message = SessionMessageSnapshot.FromSessionMessage(createdEvent.Message.ToSessionMessage())
            },
            MetadataUpdatedEvent metadataEvent => new MetadataUpdatedEvent
            {
                EventId = metadataEvent.EventId,
                SessionId = metadataEvent.SessionId,
                MessageId = metadataEvent.MessageId,
                Timestamp = metadataEvent.Timestamp,
                MetadataJson = metadataEvent.MetadataJson
            },
            MessageDeletedEvent deletedEvent => new MessageDeletedEvent
            {
                EventId = deletedEvent.EventId,
                SessionId = deletedEvent.SessionId,
                MessageId = deletedEvent.MessageId,
                Timestamp = deletedEvent.Timestamp
            },
            _ => throw new NotSupportedException($"Unsupported session message event '{@event.GetType().Name}'.")
        };
    }

    internal static SessionMessage CloneMessage(SessionMessage message)
    {
        // Copies the scalar fields and rebuilds the content block list with cloned blocks, so
        // edits to the clone's block list or blocks do not reach the source message.
        var clone = new SessionMessage(
            message.Id,
            message.SessionId,
            message.Type,
            message.Provider,
            message.Model)
        {
            Mode = message.Mode,
            IsResultMessage = message.IsResultMessage,
            Timestamp = message.Timestamp,
            Raw = message.Raw,
            StructuredMetadataJson = message.StructuredMetadataJson,
            CreationTime = message.CreationTime,
            LastModificationTime = message.LastModificationTime,
            ContentBlocks = message.ContentBlocks.Select(CloneContentBlock).ToList()
        };

        return clone;
    }

    private static MessageContentBlock CloneContentBlock(MessageContentBlock block)
    {
        // An unknown block type throws, which fails hydration or event application for any message
        // that holds one; a new block type needs a case here.
        MessageContentBlock cloned = block switch
        {
            TextContentBlock text => new TextContentBlock
            {
                Text = text.Text,
                Format = text.Format,
                Citations = text.Citations?.Select(CloneCitation).ToList()
            },
            ThinkingContentBlock thinking => new ThinkingContentBlock
            {
                Content = thinking.Content,
                IsRedacted = thinking.IsRedacted,
                Signature = thinking.Signature
            },
            ToolUseContentBlock toolUse => new ToolUseContentBlock
            {
                ToolName = toolUse.ToolName,
                ToolId = toolUse.ToolId,
                Parameters = toolUse.Parameters
            },
            ToolResultContentBlock toolResult => new ToolResultContentBlock
            {
                ToolId = toolResult.ToolId,
                IsError = toolResult.IsError,
                Result = toolResult.Result,
                ErrorMessage = toolResult.ErrorMessage
            },
            ImageContentBlock image => new ImageContentBlock
            {
                Source = image.Source,
                MediaType = image.MediaType,
                Detail = image.Detail,
                Width = image.Width,
                Height = image.Height,
                AltText = image.AltText
            },
            DocumentContentBlock document => new DocumentContentBlock
            {
                Source = document.Source,
                Title = document.Title,
                MediaType = document.MediaType,
                Citations = document.Citations?.Select(CloneCitation).ToList(),
                ExtractedText = document.ExtractedText,
                Size = document.Size
            },
            CodeExecutionBlock codeExecution => new CodeExecutionBlock
            {
                Code = codeExecution.Code,
                Language = codeExecution.Language,
                Output = codeExecution.Output,
                ErrorOutput = codeExecution.ErrorOutput,
                ExitCode = codeExecution.ExitCode,
                ExecutionTimeMs = codeExecution.ExecutionTimeMs
            },
            ResultContentBlock result => new ResultContentBlock
            {
                Subtype = result.Subtype,
                DurationMs = result.DurationMs,
                DurationApiMs = result.DurationApiMs,
                IsError = result.IsError,
                NumTurns = result.NumTurns,
                TotalCostUsd = result.TotalCostUsd,
                Usage = result.Usage,
                Result = result.Result
            },
            _ => throw new NotSupportedException($"Unsupported content block type {block.GetType().Name}.")
        };

        // Id, Order and MetadataJson are common to all block types, so they are copied once after
        // the type-specific fields.
        cloned.Id = block.Id;
        cloned.Order = block.Order;
        cloned.MetadataJson = block.MetadataJson;
        return cloned;
    }

    private static Citation CloneCitation(Citation citation)
    {
        // Citations are copied member by member so the cloned text and document blocks get their
        // own citation objects.
        return new Citation
        {
            Id = citation.Id,
            Type = citation.Type,
            Title = citation.Title,
            Url = citation.Url,
            MetadataJson = citation.MetadataJson
        };
    }
}
