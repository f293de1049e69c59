/*
 * Stores chat session messages and their content blocks in a sharded database through LinqToDB.
 * Writes and session reads go to the shard that the session id resolves to. Each message becomes
 * one message row plus one row per content block, and each block row is tied to its message by the
 * id in Guid "D" string form. Lookups and deletes by message id alone probe every existing shard
 * in turn and stop at the first hit. Each block is stored as JSON and rebuilt from its type code
 * on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LinqToDB;
using LinqToDB.Async;
using Microsoft.Extensions.Logging;
using CalsaBex.MessageStorage.Infrastructure;
using CalsaBex.MessageStorage.Routing;
using CalsaBex.Models;
using CalsaBex.DomainServices;

namespace CalsaBex.MessageStorage.Repositories;

public class SqliteSessionMessageStore : ISessionMessageStore
{
    private static readonly JsonSerializerOptions PayloadSerializerOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Opens a connection for a given shard key and lists the shard keys that exist; the resolver
    /// below maps a session id to one such key.
    /// </summary>
    private readonly ShardedMessageConnectionFactory _connectionFactory;
    private readonly ILogger<SqliteSessionMessageStore> _logger;
    private readonly SessionMessageShardResolver _shardResolver;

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
    /// Writes the message to its session's shard and returns the same instance, with its timestamps
    /// updated in place. If that shard already holds the message id, the stored message and all its
    /// blocks are overwritten.
    /// </summary>
    public async Task<SessionMessage> SaveAsync(SessionMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(message);

        var shardKey = _shardResolver.Resolve(message.SessionId);
        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);

        // The creation time from an earlier save is kept, and only an unset one gets the current
        // UTC time. LastModificationTime is reset on every save.
        if (message.CreationTime == default)
        {
            message.CreationTime = DateTime.UtcNow;
        }

        message.LastModificationTime = DateTime.UtcNow;

        await using var transaction = await db.BeginTransactionAsync(cancellationToken);
        // Block rows are deleted before the parent row, which also removes blocks that the message
        // no longer carries.
        await db.GetTable<MessageContentBlockRecord>().Where(block => block.MessageId == message.Id.ToString("D"))
            .DeleteAsync(cancellationToken);
        // Save is a delete-then-insert upsert on the message id. Both deletes and the inserts
        // below run in one transaction, so a failure midway rolls back to the previously stored
        // message and blocks.
        await db.GetTable<SessionMessageRecord>().Where(existing => existing.Id == message.Id.ToString("D"))
            .DeleteAsync(cancellationToken);

        await db.InsertAsync(ToRecord(message), token: cancellationToken);

        // Blocks are inserted in ascending Order, each linked to the parent by the message id
        // string.
        foreach (var block in message.ContentBlocks.OrderBy(x => x.Order))
        {
            await db.InsertAsync(ToRecord(message.Id, block), token: cancellationToken);
        }

        // Nothing is committed before this point, so if cancellation or an error interrupts the
        // inserts, disposing the uncommitted transaction discards the partial write.
        await transaction.CommitAsync(cancellationToken);

        _logger.LogInformation(
            "Saved message {MessageId} for session {SessionId} to shard {ShardKey}",
            message.Id,
            message.SessionId,
            shardKey);

        return message;
    }

    /// <summary>
    /// Reads only the session's own shard, so the result is ordered by Timestamp. A session with no
    /// rows yields an empty list, never null.
    /// </summary>
    public async Task<List<SessionMessage>> GetSessionMessagesAsync(SessionId sessionId, CancellationToken cancellationToken = default)
    {
        var shardKey = _shardResolver.Resolve(sessionId);
        return await LoadMessagesFromShardAsync(shardKey, sessionId, cancellationToken);
    }

    public async Task<SessionMessage?> GetMessageAsync(Guid messageId, CancellationToken cancellationToken = default)
    {
        // A message id alone does not point to a shard, so each existing shard is opened and
        // queried in turn. The first shard holding the row wins, null means no shard has it, and
        // the cost grows with the shard count.
        foreach (var shardKey in _connectionFactory.GetExistingShardKeys())
        {
            await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);
            var record = await db.GetTable<SessionMessageRecord>().FirstOrDefaultAsync(x => x.Id == messageId.ToString("D"), cancellationToken);
            if (record is null)
            {
                continue;
            }

            var blocks = await db.GetTable<MessageContentBlockRecord>()
                .Where(x => x.MessageId == record.Id)
                .OrderBy(x => x.BlockOrder)
                .ToListAsync(cancellationToken);

            return ToDomain(record, blocks);
        }

        return null;
    }

    /// <summary>
    /// Probes shards the same way as GetMessageAsync. It returns true as soon as one shard reports
    /// a deleted message row, and false after all shards are checked with no match.
    /// </summary>
    public async Task<bool> DeleteMessageAsync(Guid messageId, CancellationToken cancellationToken = default)
    {
        foreach (var shardKey in _connectionFactory.GetExistingShardKeys())
        {
            await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);

            // Block rows matching the id are deleted on every shard visited, including shards
            // where the message row itself turns out to be absent.
            await db.GetTable<MessageContentBlockRecord>().Where(block => block.MessageId == messageId.ToString("D"))
                .DeleteAsync(cancellationToken);

            var deleted = await db.GetTable<SessionMessageRecord>().Where(existing => existing.Id == messageId.ToString("D"))
                .DeleteAsync(cancellationToken);

            if (deleted > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Loads the message from whichever shard holds it and applies the entries one by one through
    /// SetStructuredMetadata. It then rewrites the whole message through SaveAsync, which replaces
    /// its blocks and bumps LastModificationTime. An empty dictionary still causes a full save;
    /// false means the message was not found.
    /// </summary>
    public async Task<bool> UpdateMessageMetadataAsync(
        Guid messageId,
        Dictionary<string, object?> metadata,
        CancellationToken cancellationToken = default)
    {
        var message = await GetMessageAsync(messageId, cancellationToken);
        if (message is null)
        {
            return false;
        }

        foreach (var kvp in metadata)
        {
            message.SetStructuredMetadata(kvp.Key, kvp.Value);
        }

        await SaveAsync(message, cancellationToken);
        return true;
    }

    /// <summary>
    /// Shard resolution is synchronous, and its result is wrapped in an already completed Task.
    /// </summary>
    public Task<string> ResolveShardKeyAsync(SessionId sessionId, CancellationToken cancellationToken = default) =>
        Task.FromResult(_shardResolver.Resolve(sessionId));

    private async Task<List<SessionMessage>> LoadMessagesFromShardAsync(
        string shardKey,
        SessionId sessionId,
        CancellationToken cancellationToken)
    {
        // Message rows are fetched first, then the blocks for all of them in one query filtered by
        // the id list, instead of one block query per message.
        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);

        var messageRecords = await db.GetTable<SessionMessageRecord>()
            .Where(x => x.SessionId == sessionId.Value)
            .OrderBy(x => x.Timestamp)
            .ToListAsync(cancellationToken);

        // Returning early avoids running the block query with an empty id list.
        if (messageRecords.Count == 0)
        {
            return new List<SessionMessage>();
        }

        var messageIds = messageRecords.Select(x => x.Id).ToList();
        var blockRecords = await db.GetTable<MessageContentBlockRecord>()
            .Where(x => messageIds.Contains(x.MessageId))
            .OrderBy(x => x.BlockOrder)
            .ToListAsync(cancellationToken);

        // Grouping keeps the BlockOrder sorting from the query. For example, blocks at orders 0
        // and 1 for message A and at 0 for message B give A→[0,1] and B→[0]. Matching ignores
        // letter case, and a message with no block rows falls back to an empty list.
        var blocksByMessageId = blockRecords.GroupBy(x => x.MessageId)
            .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.OrdinalIgnoreCase);

        return messageRecords.Select(record => ToDomain(record, blocksByMessageId.GetValueOrDefault(record.Id, new List<MessageContentBlockRecord>()))).ToList();
    }

    /// <summary>
    /// Enums are stored as their integer values, so changing the numeric values of MessageType or
    /// MessageMode members would change how existing rows read back. CreationTime falls back to the
    /// current time when it is unset.
    /// </summary>
    private static SessionMessageRecord ToRecord(SessionMessage message) =>
        new SessionMessageRecord
        {
            Id = message.Id.ToString("D"),
            SessionId = message.SessionId.Value,
            Type = (int)message.Type,
            Mode = (int)message.Mode,
            IsResultMessage = message.IsResultMessage,
            Timestamp = message.Timestamp,
            Model = message.Model,
            Provider = message.Provider,
            Raw = message.Raw,
            StructuredMetadataJson = message.StructuredMetadataJson,
            CreationTime = message.CreationTime == default ? DateTime.UtcNow : message.CreationTime,
            LastModificationTime = message.LastModificationTime
        };

    private static MessageContentBlockRecord ToRecord(Guid messageId, MessageContentBlock block) =>
        new MessageContentBlockRecord
        {
            Id = block.Id,
            MessageId = messageId.ToString("D"),
            Type = (int)block.Type,
            BlockOrder = block.Order,
            MetadataJson = block.MetadataJson,
            PayloadJson = JsonSerializer.Serialize(block, block.GetType(), PayloadSerializerOptions),
        };

    private static SessionMessage ToDomain(SessionMessageRecord messageRecord, IReadOnlyList<MessageContentBlockRecord> blockRecords)
    {
        var message = new SessionMessage(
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
        };

        // The stored timestamps are set after construction. Blocks are sorted by Order again, so
        // the result does not rely on the caller passing them in order.
        message.CreationTime = messageRecord.CreationTime;
        message.LastModificationTime = messageRecord.LastModificationTime;
        message.ContentBlocks = blockRecords.Select(ToDomainBlock).OrderBy(x => x.Order).ToList();
        return message;
    }

    private static MessageContentBlock ToDomainBlock(MessageContentBlockRecord record)
    {
        // The integer Type column selects the concrete class to deserialize. A value with no case
        // here throws NotSupportedException, and a payload that deserializes to null throws
        // InvalidOperationException below.
        MessageContentBlock? block = (ContentBlockType)record.Type switch
        {
            ContentBlockType.Text => JsonSerializer.Deserialize<TextContentBlock>(record.PayloadJson, PayloadSerializerOptions),
            ContentBlockType.Thinking => JsonSerializer.Deserialize<ThinkingContentBlock>(record.PayloadJson, PayloadSerializerOptions),
            ContentBlockType.ToolUse => JsonSerializer.Deserialize<ToolUseContentBlock>(record.PayloadJson, PayloadSerializerOptions),
            ContentBlockType.ToolResult => JsonSerializer.Deserialize<ToolResultContentBlock>(record.PayloadJson, PayloadSerializerOptions),
            ContentBlockType.Image => JsonSerializer.Deserialize<ImageContentBlock>(record.PayloadJson, PayloadSerializerOptions),
            ContentBlockType.Document => JsonSerializer.Deserialize<DocumentContentBlock>(record.PayloadJson, PayloadSerializerOptions),
            ContentBlockType.CodeExecution => JsonSerializer.Deserialize<CodeExecutionBlock>(record.PayloadJson, PayloadSerializerOptions),
            ContentBlockType.Result => JsonSerializer.Deserialize<ResultContentBlock>(record.PayloadJson, PayloadSerializerOptions),
            _ => throw new NotSupportedException($"Unsupported content block type {(ContentBlockType)record.Type}"),
        };

        if (block is null)
        {
            throw new InvalidOperationException("Failed to deserialize content block " + record.Id);
        }

        // Id, Order and MetadataJson are taken from the row columns and override whatever values
        // the payload JSON held for them.
        block.Id = record.Id;
        block.Order = record.BlockOrder;
        block.MetadataJson = record.MetadataJson;
        return block;
    }
}
