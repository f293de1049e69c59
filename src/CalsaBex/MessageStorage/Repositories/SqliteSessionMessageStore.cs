/*
 * Stores session messages as an append-only event log in sharded SQLite databases and rebuilds
 * each session's current message list by folding events over a starting state. Session-scoped
 * calls resolve a shard from the session id, open a context for it, and read or write the event
 * table, the per-session snapshot table and the legacy message and content-block tables. Writes
 * skip events whose id is already stored. Batch appends and compaction run inside a BEGIN
 * EXCLUSIVE transaction. Reads start from the snapshot if one exists, or else from legacy rows,
 * then apply later events in sequence order. Lookups by message id alone search every existing
 * shard.
 */
using System.Data;
using System.Text.Json;
using LinqToDB;
using LinqToDB.Async;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.MessageStorage.Infrastructure;
using CalsaBex.MessageStorage.Routing;
using CalsaBex.MessageStorage.Serialization;
using CalsaBex.Models;

namespace CalsaBex.MessageStorage.Repositories;

/// <summary>
/// Holds no per-session state, so each public call opens and disposes its own shard context.
/// </summary>
public class SqliteSessionMessageStore : ISessionMessageStore
{
    /// <summary>
    /// Minimum count of uncompacted events a session needs before CompactSessionAsync writes a
    /// snapshot: with 99 it commits without changes, and with 100 it folds and snapshots.
    /// </summary>
    private const int CompactionThreshold = 100;

    private readonly ShardedMessageConnectionFactory _connectionFactory;
    private readonly ILogger<SqliteSessionMessageStore> _logger;
    private readonly SessionMessageShardResolver _shardResolver;
    /// <summary>
    /// Shared by the append and load paths, so the type code and payload it writes are the ones it
    /// later reads back.
    /// </summary>
    private readonly SessionMessageEventSerializer _eventSerializer = new();

    public SqliteSessionMessageStore(
        ShardedMessageConnectionFactory connectionFactory,
        SessionMessageShardResolver shardResolver,
        ILogger<SqliteSessionMessageStore> logger)
    {
        _connectionFactory = connectionFactory;
        _shardResolver = shardResolver;
        _logger = logger;
    }

    /// <summary>
    /// Routes one event to its session's shard and inserts it unless an event with the same EventId
    /// is already stored there; a duplicate is logged and otherwise ignored, not thrown.
    /// </summary>
    public async Task AppendEventAsync(SessionMessageEvent @event, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(@event);

        var shardKey = _shardResolver.Resolve(@event.SessionId);
        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);
        var appended = await AppendEventAsync(db, @event, cancellationToken);
        if (appended)
        {
            _logger.LogDebug(
                "Appended {EventType} event {EventId} for session {SessionId} to shard {ShardKey}",
                SessionMessageEventSerializer.GetEventType(@event),
                @event.EventId,
                @event.SessionId,
                shardKey);
            return;
        }

        _logger.LogDebug(
            "Ignored duplicate session message event {EventId} for session {SessionId}",
            @event.EventId,
            @event.SessionId);
    }

    /// <summary>
    /// Inserts a list of events in one exclusive transaction on one shard, so either every new
    /// event is stored or none are. Example: five events where two EventIds already exist gives
    /// requested 5, inserted 3, duplicate 2. An EventId repeated within the list also counts as a
    /// duplicate, since its second copy sees the first insert on the same connection.
    /// </summary>
    public async Task<SessionMessageBatchAppendResult> AppendEventsBatchAsync(
        IReadOnlyList<SessionMessageEvent> events,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(events);

        // An empty list returns zero counts without resolving a shard or opening a connection.
        if (events.Count == 0)
        {
            return new SessionMessageBatchAppendResult
            {
                RequestedCount = 0,
                InsertedCount = 0,
                DuplicateCount = 0
            };
        }

        var firstSessionId = events[0].SessionId;
        var shardKey = _shardResolver.Resolve(firstSessionId);
        // Every event must map to the first event's shard, checked before any connection opens;
        // events from different sessions are accepted when they resolve to the same shard.
        if (events.Any(@event => _shardResolver.Resolve(@event.SessionId) != shardKey))
        {
            throw new InvalidOperationException("Session message batch append must target a single shard.");
        }

        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);
        var insertedCount = 0;
        // Set only after COMMIT succeeds, so the catch block rolls back a transaction that is
        // still open; a failing COMMIT leaves it false and triggers ROLLBACK.
        var transactionCompleted = false;

        await ExecuteNonQueryAsync(db, "BEGIN EXCLUSIVE;", cancellationToken);
        try
        {
            foreach (var evt in events)
            {
                if (await AppendEventAsync(db, evt, cancellationToken))
                {
                    insertedCount++;
                }
            }

            await ExecuteNonQueryAsync(db, "COMMIT;", cancellationToken);
            transactionCompleted = true;
        }
        catch
        {
            if (!transactionCompleted)
            {
                await ExecuteNonQueryAsync(db, "ROLLBACK;", cancellationToken);
            }

            throw;
        }

        var duplicateCount = events.Count - insertedCount;
        _logger.LogDebug(
            "Batch appended session message events for session {SessionId} to shard {ShardKey}: requested {RequestedCount}, inserted {InsertedCount}, duplicate {DuplicateCount}",
            firstSessionId,
            shardKey,
            events.Count,
            insertedCount,
            duplicateCount);
        return new SessionMessageBatchAppendResult
        {
            RequestedCount = events.Count,
            InsertedCount = insertedCount,
            DuplicateCount = duplicateCount
        };
    }

    /// <summary>
    /// Returns the current, ordered message list for one session from its own shard.
    /// </summary>
    public async Task<List<SessionMessage>> FoldSessionMessagesAsync(
        SessionId sessionId,
        CancellationToken cancellationToken = default)
    {
        var shardKey = _shardResolver.Resolve(sessionId);
        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);

        return await FoldSessionMessagesInternalAsync(db, sessionId, cancellationToken);
    }

    /// <summary>
    /// Checks each existing shard in turn and collects the sessions that have a legacy row or any
    /// event for this message id. It then folds each of those sessions until one yields the
    /// message. A message whose last event is a delete folds away, so the search moves on and
    /// returns null if nothing else matches. Cost grows with shard count and session size, since
    /// each candidate session is folded in full.
    /// </summary>
    public async Task<SessionMessage?> GetMessageAsync(Guid messageId, CancellationToken cancellationToken = default)
    {
        // Ids are stored as hyphenated strings, so the lookup key uses the same "D" format as the
        // append path.
        var messageKey = messageId.ToString("D");
        foreach (var shardKey in _connectionFactory.GetExistingShardKeys())
        {
            await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);
            var sessionIds = await FindSessionIdsOfMessageAsync(db, messageKey, cancellationToken);
            foreach (var sessionId in sessionIds)
            {
                var message = (await FoldSessionMessagesInternalAsync(db, sessionId, cancellationToken))
                    .FirstOrDefault(message => message.Id == messageId);
                if (message != null)
                {
                    return message;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Deletion is logical: it appends a delete event to the message's session rather than removing
    /// rows. It returns false when no fold contains the message, which includes a message already
    /// deleted.
    /// </summary>
    public async Task<bool> DeleteMessageAsync(Guid messageId, CancellationToken cancellationToken = default)
    {
        var message = await GetMessageAsync(messageId, cancellationToken);
        if (message is null)
        {
            return false;
        }

        await AppendEventAsync(new MessageDeletedEvent
        {
            EventId = Guid.NewGuid(),
            SessionId = message.SessionId,
            MessageId = messageId,
            Timestamp = DateTimeOffset.UtcNow,
        }, cancellationToken);

        return true;
    }

    /// <summary>
    /// Appends a metadata event for an existing message and returns false when the message is not
    /// found. The stored keys are applied one by one over the message's structured metadata each
    /// time the session is folded.
    /// </summary>
    public async Task<bool> UpdateMessageMetadataAsync(
        Guid messageId,
        Dictionary<string, object> metadata,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(metadata);

        var message = await GetMessageAsync(messageId, cancellationToken);
        if (message is null)
        {
            return false;
        }

        // The caller's dictionary is copied into the event, so later changes to it do not alter
        // what gets serialized.
        await AppendEventAsync(new MetadataUpdatedEvent
        {
            EventId = Guid.NewGuid(),
            SessionId = message.SessionId,
            MessageId = messageId,
            Timestamp = DateTimeOffset.UtcNow,
            Metadata = new Dictionary<string, object>(metadata),
        }, cancellationToken);

        return true;
    }

    /// <summary>
    /// Once a session has at least CompactionThreshold uncompacted events, folds them into a
    /// snapshot and flags them as compacted, so later folds start from the snapshot and skip them.
    /// The exclusive transaction keeps other writers out while the events are read, the snapshot is
    /// written and the flags are set. That way the snapshot's sequence id matches exactly the
    /// events it covers.
    /// </summary>
    public async Task CompactSessionAsync(SessionId sessionId, CancellationToken cancellationToken = default)
    {
        var shardKey = _shardResolver.Resolve(sessionId);
        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);

        var transactionCompleted = false;
        await ExecuteNonQueryAsync(db, "BEGIN EXCLUSIVE;", cancellationToken);
        try
        {
            var uncompactedEvents = await db.GetTable<SessionMessageEventRecord>()
                .Where(x => x.SessionId == sessionId.Value && !x.ShardCompacted)
                .OrderBy(x => x.SequenceId)
                .ToListAsync(cancellationToken);

            // Below the threshold nothing changes, but the open transaction still has to be
            // committed to end it.
            if (uncompactedEvents.Count < CompactionThreshold)
            {
                await ExecuteNonQueryAsync(db, "COMMIT;", cancellationToken);
                transactionCompleted = true;
                return;
            }

            // The fold runs inside the transaction and starts from any earlier snapshot, so the
            // new snapshot holds the earlier one plus every event now being compacted.
            var messages = await FoldSessionMessagesInternalAsync(db, sessionId, cancellationToken);
            // Stored as JSON of a dictionary keyed by message id, the same shape LoadSnapshotAsync
            // deserializes.
            var snapshotJson = JsonSerializer.SerializeToUtf8Bytes(
                messages.ToDictionary(message => message.Id),
                MessageStorageJsonSerializerOptions.Default);
            // The list is ordered by SequenceId, so its last entry has the highest one; that value
            // becomes the snapshot's sequence id and the upper bound of the flag update.
            var maxSequenceId = uncompactedEvents[^1].SequenceId;

            // Writes the session's snapshot row with InsertOrReplaceAsync, so a row with the same
            // key is overwritten rather than duplicated.
            await db.InsertOrReplaceAsync(new SessionMessageSnapshotRecord
            {
                SessionId = sessionId.Value,
                SnapshotZstd = snapshotJson,
                SequenceId = maxSequenceId,
                CreatedAt = DateTimeOffset.UtcNow.ToString("O")
            }, token: cancellationToken);

            // Events are flagged rather than deleted, so FindSessionIdsOfMessageAsync still finds
            // their message ids and LoadEventsAsync still sees them when called without a snapshot
            // bound.
            await db.GetTable<SessionMessageEventRecord>()
                .Where(x => x.SessionId == sessionId.Value
                    && !x.ShardCompacted
                    && x.SequenceId <= maxSequenceId)
                .Set(x => x.ShardCompacted, true)
                .UpdateAsync(cancellationToken);

            await ExecuteNonQueryAsync(db, "COMMIT;", cancellationToken);
            transactionCompleted = true;
        }
        catch
        {
            if (!transactionCompleted)
            {
                await ExecuteNonQueryAsync(db, "ROLLBACK;", cancellationToken);
            }

            throw;
        }
    }

    /// <summary>
    /// Exposes the synchronous resolver behind the async interface.
    /// </summary>
    public Task<string> ResolveShardKeyAsync(SessionId sessionId, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(_shardResolver.Resolve(sessionId));
    }

    /// <summary>
    /// Checks the event table for the EventId and inserts only when it is absent, returning whether
    /// a row was written. It takes the caller's context, so within a batch every check and insert
    /// runs inside the batch transaction. The timestamp is converted to UTC and written in
    /// round-trip "O" format; SequenceId is not assigned here.
    /// </summary>
    private async Task<bool> AppendEventAsync(
        ShardedMessageDbContext db,
        SessionMessageEvent @event,
        CancellationToken cancellationToken)
    {
        var eventId = @event.EventId.ToString("D");
        if (await db.GetTable<SessionMessageEventRecord>().Where(x => x.EventId == eventId).AnyAsync(cancellationToken))
        {
            return false;
        }

        var serializedPayload = _eventSerializer.Serialize(@event);
        await db.InsertAsync(new SessionMessageEventRecord
        {
            EventId = eventId,
            SessionId = @event.SessionId.Value,
            MessageId = @event.MessageId.ToString("D"),
            EventType = (int)SessionMessageEventSerializer.GetEventType(@event),
            PayloadZstd = serializedPayload,
            Timestamp = @event.Timestamp.ToUniversalTime().ToString("O"),
            ShardCompacted = false
        }, token: cancellationToken);

        return true;
    }

    /// <summary>
    /// Rebuilds a session's messages in three steps: a starting state from the snapshot or legacy
    /// rows, then each later event applied in sequence order, then removal of ids whose last event
    /// deleted them. The result is sorted by Timestamp, then CreationTime, then Id, so ties come
    /// out in a fixed order.
    /// </summary>
    private async Task<List<SessionMessage>> FoldSessionMessagesInternalAsync(
        ShardedMessageDbContext db,
        SessionId sessionId,
        CancellationToken cancellationToken)
    {
        var snapshot = await LoadSnapshotAsync(db, sessionId, cancellationToken);
        // A snapshot is folded from the legacy rows and every event up to its sequence id, so it
        // already covers the legacy rows, and one it lacks was deleted before compaction. Legacy
        // rows are the starting state only when there is no snapshot.
        var state = snapshot?.Messages ?? new Dictionary<Guid, SessionMessage>();

        if (snapshot is null)
        {
            foreach (var message in await LoadLegacyMessagesAsync(db, sessionId, cancellationToken))
            {
                state[message.Id] = message;
            }
        }

        // With a snapshot, only uncompacted events after its sequence id are read; without one,
        // the whole event log is replayed over the legacy rows.
        var events = await LoadEventsAsync(db, sessionId, snapshot?.SequenceId, cancellationToken);
        var tombstonedMessageIds = new HashSet<Guid>();
        foreach (var evt in events)
        {
            ApplyEvent(state, tombstonedMessageIds, evt);
        }

        // Drops every id still tombstoned after the last event has been applied.
        foreach (var messageId in tombstonedMessageIds)
        {
            state.Remove(messageId);
        }

        return state.Values
            .OrderBy(message => message.Timestamp)
            .ThenBy(message => message.CreationTime)
            .ThenBy(message => message.Id)
            .ToList();
    }

    /// <summary>
    /// Returns null when the session has no snapshot row; a row that deserializes to null becomes
    /// an empty dictionary rather than an error.
    /// </summary>
    private async Task<SessionFoldSnapshot?> LoadSnapshotAsync(
        ShardedMessageDbContext db,
        SessionId sessionId,
        CancellationToken cancellationToken)
    {
        var snapshot = await db.GetTable<SessionMessageSnapshotRecord>()
            .FirstOrDefaultAsync(x => x.SessionId == sessionId.Value, cancellationToken);

        if (snapshot is null)
        {
            return null;
        }

        var messages = JsonSerializer.Deserialize<Dictionary<Guid, SessionMessage>>(
            snapshot.SnapshotZstd,
            MessageStorageJsonSerializerOptions.Default) ?? new Dictionary<Guid, SessionMessage>();

        return new SessionFoldSnapshot(snapshot.SequenceId, messages);
    }

    /// <summary>
    /// Starts with every event of the session and narrows by sequence id and compaction flag only
    /// when a snapshot bound is given. Each record's stored event type selects the payload type it
    /// is decoded as.
    /// </summary>
    private async Task<List<SessionMessageEvent>> LoadEventsAsync(
        ShardedMessageDbContext db,
        SessionId sessionId,
        long? afterSequenceId,
        CancellationToken cancellationToken)
    {
        var query = db.GetTable<SessionMessageEventRecord>().Where(x => x.SessionId == sessionId.Value);
        if (afterSequenceId.HasValue)
        {
            query = query.Where(x => x.SequenceId > afterSequenceId.Value && !x.ShardCompacted);
        }

        var eventRecords = await query.OrderBy(x => x.SequenceId).ToListAsync(cancellationToken);

        return eventRecords
            .Select(record => _eventSerializer.Deserialize(
                (SessionMessageEventType)record.EventType,
                record.PayloadZstd))
            .ToList();
    }

    /// <summary>
    /// Applies one event to the in-memory state, and tombstones track which ids were deleted most
    /// recently. A create clears the tombstone, and so does a metadata update on a message still
    /// present. Example: create A, delete A, update A leaves A absent, because the update finds no
    /// entry; create A, delete A, create A leaves A present.
    /// </summary>
    private static void ApplyEvent(
        Dictionary<Guid, SessionMessage> state,
        HashSet<Guid> tombstonedMessageIds,
        SessionMessageEvent @event)
    {
        switch (@event)
        {
            case MessageCreatedEvent created:
                state[created.MessageId] = created.Message.ToSessionMessage();
                tombstonedMessageIds.Remove(created.MessageId);
                break;
            case MetadataUpdatedEvent metadataUpdated:
                // Updates for ids not in state, such as deleted or never-created messages, are
                // ignored.
                if (!state.TryGetValue(metadataUpdated.MessageId, out var existing))
                {
                    break;
                }

                foreach (var kvp in metadataUpdated.Metadata)
                {
                    // Changes the message object held in state in place, key by key.
                    existing.SetStructuredMetadata(kvp.Key, kvp.Value);
                }

                tombstonedMessageIds.Remove(metadataUpdated.MessageId);
                break;
            case MessageDeletedEvent deleted:
                state.Remove(deleted.MessageId);
                tombstonedMessageIds.Add(deleted.MessageId);
                break;
            default:
                // An unknown event type stops the fold with an exception rather than being
                // skipped.
                throw new NotSupportedException($"Unsupported session message event '{@event.GetType().Name}'.");
        }
    }

    /// <summary>
    /// Gathers candidate sessions for a message id from both the legacy table and the event log.
    /// Blank values are dropped, duplicates are merged ignoring case, and each remaining value is
    /// converted with SessionId.From.
    /// </summary>
    private static async Task<List<SessionId>> FindSessionIdsOfMessageAsync(
        ShardedMessageDbContext db,
        string messageKey,
        CancellationToken cancellationToken)
    {
        var legacySessionIds = await db.GetTable<SessionMessageRecord>()
            .Where(x => x.Id == messageKey)
            .Select(x => x.SessionId)
            .ToListAsync(cancellationToken);

        var eventSessionIds = await db.GetTable<SessionMessageEventRecord>()
            .Where(x => x.MessageId == messageKey)
            .Select(x => x.SessionId)
            .Distinct()
            .ToListAsync(cancellationToken);

        return legacySessionIds
            .Concat(eventSessionIds)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(SessionId.From)
            .ToList();
    }

    /// <summary>
    /// Loads a session's legacy messages with their content blocks, fetching all blocks for those
    /// messages in one query and grouping them by message id.
    /// </summary>
    private async Task<List<SessionMessage>> LoadLegacyMessagesAsync(
        ShardedMessageDbContext db,
        SessionId sessionId,
        CancellationToken cancellationToken)
    {
        var messageRecords = await db.GetTable<SessionMessageRecord>()
            .Where(x => x.SessionId == sessionId.Value)
            .OrderBy(x => x.Timestamp)
            .ToListAsync(cancellationToken);

        // Returns early, so no block query is built with an empty id list.
        if (messageRecords.Count == 0)
        {
            return [];
        }

        var messageIds = messageRecords.Select(x => x.Id).ToList();
        var blockRecords = await db.GetTable<MessageContentBlockRecord>()
            .Where(x => messageIds.Contains(x.MessageId))
            .OrderBy(x => x.BlockOrder)
            .ToListAsync(cancellationToken);

        // Grouping and lookup ignore case, so a block whose MessageId differs from its message's
        // id only in letter case still attaches to that message.
        var blocksByMessageId = blockRecords
            .GroupBy(x => x.MessageId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.OrdinalIgnoreCase);

        // A message with no block rows gets an empty block list.
        return messageRecords.Select(record => ToDomain(
                record,
                blocksByMessageId.GetValueOrDefault(record.Id, [])))
            .ToList();
    }

    /// <summary>
    /// Pairs the deserialized messages with the highest event sequence id the snapshot covers.
    /// </summary>
    private sealed record SessionFoldSnapshot(
        long SequenceId,
        Dictionary<Guid, SessionMessage> Messages);

    /// <summary>
    /// Maps a domain block to its row form: id, order and metadata go to their own columns, and the
    /// whole block, serialized as its runtime type, goes to PayloadJson.
    /// </summary>
    private static MessageContentBlockRecord ToRecord(Guid messageId, MessageContentBlock block)
    {
        return new MessageContentBlockRecord
        {
            Id = block.Id,
            MessageId = messageId.ToString("D"),
            Type = (int)block.Type,
            BlockOrder = block.Order,
            MetadataJson = block.MetadataJson,
            PayloadJson = JsonSerializer.Serialize(block, block.GetType(), MessageStorageJsonSerializerOptions.Default)
        };
    }

    /// <summary>
    /// Casts stored integer columns back to the MessageType and MessageMode enums and sorts the
    /// content blocks by their Order.
    /// </summary>
    private static SessionMessage ToDomain(
        SessionMessageRecord messageRecord,
        IReadOnlyList<MessageContentBlockRecord> blockRecords)
    {
        return new SessionMessage(
            Guid.Parse(messageRecord.Id),
            SessionId.From(messageRecord.SessionId),
            (MessageType)messageRecord.Type,
            messageRecord.Provider,
            messageRecord.Model)
        {
            Mode = (MessageMode)messageRecord.Mode,
            IsResultMessage = messageRecord.IsResultMessage,
            Timestamp = messageRecord.Timestamp,
            Raw = messageRecord.Raw,
            StructuredMetadataJson = messageRecord.StructuredMetadataJson,
            CreationTime = messageRecord.CreationTime,
            LastModificationTime = messageRecord.LastModificationTime,
            ContentBlocks = blockRecords.Select(ToDomainBlock).OrderBy(x => x.Order).ToList()
        };
    }

    private static MessageContentBlock ToDomainBlock(MessageContentBlockRecord record)
    {
        // The stored type code picks the concrete block class to deserialize into; an unknown code
        // throws NotSupportedException.
        MessageContentBlock? deserialized = (ContentBlockType)record.Type switch
        {
            ContentBlockType.Text => JsonSerializer.Deserialize<TextContentBlock>(record.PayloadJson, MessageStorageJsonSerializerOptions.Default),
            ContentBlockType.Thinking => JsonSerializer.Deserialize<ThinkingContentBlock>(record.PayloadJson, MessageStorageJsonSerializerOptions.Default),
            ContentBlockType.ToolUse => JsonSerializer.Deserialize<ToolUseContentBlock>(record.PayloadJson, MessageStorageJsonSerializerOptions.Default),
            ContentBlockType.ToolResult => JsonSerializer.Deserialize<ToolResultContentBlock>(record.PayloadJson, MessageStorageJsonSerializerOptions.Default),
            ContentBlockType.Image => JsonSerializer.Deserialize<ImageContentBlock>(record.PayloadJson, MessageStorageJsonSerializerOptions.Default),
            ContentBlockType.Document => JsonSerializer.Deserialize<DocumentContentBlock>(record.PayloadJson, MessageStorageJsonSerializerOptions.Default),
            ContentBlockType.CodeExecution => JsonSerializer.Deserialize<CodeExecutionBlock>(record.PayloadJson, MessageStorageJsonSerializerOptions.Default),
            ContentBlockType.Result => JsonSerializer.Deserialize<ResultContentBlock>(record.PayloadJson, MessageStorageJsonSerializerOptions.Default),
            _ => throw new NotSupportedException($"Unsupported content block type {(ContentBlockType)record.Type}")
        };

        // A payload that deserializes to null throws, naming the block id.
        var block = deserialized ?? throw new InvalidOperationException("Failed to deserialize content block " + record.Id);

        // Id, order and metadata come from the row's columns and overwrite whatever the payload
        // held, so the columns decide these values.
        block.Id = record.Id;
        block.Order = record.BlockOrder;
        block.MetadataJson = record.MetadataJson;
        return block;
    }

    /// <summary>
    /// Runs raw SQL on the connection the context opens, which lets BEGIN, COMMIT and ROLLBACK be
    /// issued directly rather than through a separate transaction object.
    /// </summary>
    private static async Task ExecuteNonQueryAsync(ShardedMessageDbContext db, string sql, CancellationToken cancellationToken)
    {
        var connection = await db.OpenDbConnectionAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
