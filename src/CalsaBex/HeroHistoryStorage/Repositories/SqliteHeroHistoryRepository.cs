/*
 * Stores and reads hero history events in SQLite shards, choosing the shard from the hero id
 * through the resolver. Batch writes group events by shard and insert each group in its own
 * transaction. Rows rejected by a constraint are skipped and counted as duplicates. A query reads
 * a single hero's shard, applies optional filters and returns a page, newest first, with an opaque
 * cursor built from the last row's timestamp and id. The purge deletes rows with the legacy event
 * type from every shard.
 */
using System.Linq.Expressions;
using LinqToDB;
using LinqToDB.Async;
using Microsoft.Data.Sqlite;
using CalsaBex.HeroHistoryStorage.Infrastructure;
using CalsaBex.HeroHistoryStorage.Routing;
using CalsaBex.DomainServices;

namespace CalsaBex.HeroHistoryStorage.Repositories;

public class SqliteHeroHistoryRepository : IHeroHistoryRepository
{
    /// <summary>
    /// Compared against the stored EventType text, not against a parsed enum value.
    /// </summary>
    private const string LegacyRandomEventWireName = "random-event";
    private readonly ShardedHeroHistoryConnectionFactory _connectionFactory;
    private readonly HeroHistoryShardResolver _shardResolver;
    private readonly ILogger<SqliteHeroHistoryRepository> _logger;

    public SqliteHeroHistoryRepository(
        ShardedHeroHistoryConnectionFactory connectionFactory,
        HeroHistoryShardResolver shardResolver,
        ILogger<SqliteHeroHistoryRepository> logger)
    {
        _connectionFactory = connectionFactory;
        _shardResolver = shardResolver;
        _logger = logger;
    }

    public async Task<HeroHistoryBatchRecordResult> RecordBatchAsync(
        IReadOnlyCollection<HeroHistoryEventWriteModel> events,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(events);

        // An empty batch returns a default result and opens no shard.
        if (events.Count == 0)
        {
            return new HeroHistoryBatchRecordResult();
        }

        var insertedCount = 0;
        // Each group gets one connection and one transaction, so events for different heroes that
        // map to the same shard are written together.
        foreach (var shardGroup in events.GroupBy(item => _shardResolver.ResolveShardKey(item.HeroId), StringComparer.Ordinal))
        {
            await using var db = await _connectionFactory.CreateAsync(shardGroup.Key, cancellationToken);
            await db.BeginTransactionAsync(cancellationToken);

            try
            {
                foreach (var item in shardGroup)
                {
                    insertedCount += await InsertOrIgnoreAsync(db, item, cancellationToken);
                }

                await db.CommitTransactionAsync(cancellationToken);
            }
            catch
            {
                await db.RollbackTransactionAsync(cancellationToken);
                throw;
            }

            // This count includes events that were skipped as duplicates.
            _logger.LogDebug(
                "Recorded {Count} hero history events into shard {ShardKey}",
                shardGroup.Count(),
                shardGroup.Key);
        }

        return new HeroHistoryBatchRecordResult
        {
            RequestedCount = events.Count,
            InsertedCount = insertedCount,
            DuplicateCount = Math.Max(0, events.Count - insertedCount),
        };
    }

    public async Task<int> PurgeLegacyRandomEventsAsync(CancellationToken cancellationToken = default)
    {
        var deletedCount = 0;
        foreach (var shardKey in _shardResolver.GetAllShardKeys())
        {
            await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);
            // Runs as one DELETE statement per shard, without loading any rows.
            var deleted = await db.GetTable<ShardedHeroHistoryRecord>()
                .Where(item => item.EventType == LegacyRandomEventWireName)
                .DeleteAsync(cancellationToken);
            if (deleted > 0)
            {
                _logger.LogInformation(
                    "Purged {Count} legacy hero history random-event rows from shard {ShardKey}",
                    deleted,
                    shardKey);
            }

            deletedCount += deleted;
        }

        return deletedCount;
    }

    public async Task<HeroHistoryQueryResult> QueryAsync(
        HeroHistoryQuery query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        // A query reads only the single shard that the hero id maps to.
        var shardKey = _shardResolver.ResolveShardKey(query.HeroId);
        await using var db = await _connectionFactory.CreateAsync(shardKey, cancellationToken);

        // A page size of zero or less is treated as 1.
        var pageSize = Math.Max(1, query.PageSize);
        var dataQuery = db.GetTable<ShardedHeroHistoryRecord>()
            .Where(item => item.HeroId == query.HeroId);

        if (query.EventTypes.Count > 0)
        {
            dataQuery = dataQuery.Where(BuildEventTypePredicate(query.EventTypes));
        }

        if (query.FromUtc.HasValue)
        {
            // ToUniversalTime treats an Unspecified value as local time and shifts it before
            // comparing.
            var fromUtc = query.FromUtc.Value.ToUniversalTime();
            dataQuery = dataQuery.Where(item => item.OccurredAtUtc >= fromUtc);
        }

        if (query.ToUtc.HasValue)
        {
            var toUtc = query.ToUtc.Value.ToUniversalTime();
            dataQuery = dataQuery.Where(item => item.OccurredAtUtc <= toUtc);
        }

        // A category that is null, empty or whitespace applies no filter. Any other value must
        // match exactly.
        if (!string.IsNullOrWhiteSpace(query.SourceCategory))
        {
            dataQuery = dataQuery.Where(item => item.SourceCategory == query.SourceCategory);
        }

        // Keyset paging returns only rows that come strictly after the cursor in descending
        // (OccurredAtUtc, Id) order. A cursor that cannot be decoded is ignored, and the first
        // page is returned.
        if (TryDecodeCursor(query.Cursor, out var cursorOccurredAtUtc, out var cursorId))
        {
            dataQuery = dataQuery.Where(item =>
                item.OccurredAtUtc < cursorOccurredAtUtc ||
                item.OccurredAtUtc == cursorOccurredAtUtc && item.Id < cursorId);
        }

        // One extra row is fetched only to learn whether another page exists.
        var records = await dataQuery
            .OrderByDescending(item => item.OccurredAtUtc)
            .ThenByDescending(item => item.Id)
            .Take(pageSize + 1)
            .ToListAsync(cancellationToken);

        // For example, with a page size of 20, 21 rows means hasMore is true, 20 rows are returned
        // and the cursor comes from the 20th.
        var hasMore = records.Count > pageSize;
        var pageRecords = hasMore
            ? records.Take(pageSize).ToList()
            : records;

        var nextCursor = hasMore && pageRecords.Count > 0
            ? EncodeCursor(EnsureUtc(pageRecords[^1].OccurredAtUtc), pageRecords[^1].Id)
            : null;

        return new HeroHistoryQueryResult
        {
            Items = pageRecords.Select(MapToDomain).ToList(),
            NextCursor = nextCursor,
        };
    }

    private static async Task<int> InsertOrIgnoreAsync(
        ShardedHeroHistoryDbContext db,
        HeroHistoryEventWriteModel item,
        CancellationToken cancellationToken)
    {
        try
        {
            // Any exception other than a constraint violation propagates, and RecordBatchAsync
            // then rolls back the shard's transaction.
            await db.InsertAsync(ToRecord(item), token: cancellationToken);
            return 1;
        }
        catch (Exception exception) when (IsUniqueConstraintViolation(exception))
        {
            return 0;
        }
    }

    /// <summary>
    /// The event type is stored as its wire name, the time is converted to UTC, and a null dedupe
    /// key becomes an empty string.
    /// </summary>
    private static ShardedHeroHistoryRecord ToRecord(HeroHistoryEventWriteModel item) => new()
    {
        HeroId = item.HeroId,
        EventType = item.EventType.ToWireName(),
        OccurredAtUtc = item.OccurredAtUtc.ToUniversalTime(),
        SourceCategory = item.SourceCategory,
        SourceId = item.SourceId,
        Summary = item.Summary,
        Status = item.Status,
        ExperienceDelta = item.ExperienceDelta,
        LevelBefore = item.LevelBefore,
        LevelAfter = item.LevelAfter,
        PayloadJson = item.PayloadJson,
        DedupeKey = item.DedupeKey ?? string.Empty,
    };

    private static HeroHistoryEvent MapToDomain(ShardedHeroHistoryRecord record)
    {
        var eventTypeWireName = record.EventType;
        // If any returned row has an unrecognised event type, the whole query throws.
        if (!HeroHistoryEventTypeExtensions.TryParseWireName(eventTypeWireName, out var eventType))
        {
            throw new InvalidOperationException($"Unknown hero history event type '{eventTypeWireName}'.");
        }

        return new HeroHistoryEvent
        {
            Id = record.Id,
            HeroId = record.HeroId,
            EventType = eventType,
            OccurredAtUtc = EnsureUtc(record.OccurredAtUtc),
            SourceCategory = record.SourceCategory,
            SourceId = record.SourceId,
            Summary = record.Summary,
            Status = record.Status,
            ExperienceDelta = record.ExperienceDelta,
            LevelBefore = record.LevelBefore,
            LevelAfter = record.LevelAfter,
            PayloadJson = record.PayloadJson,
            DedupeKey = record.DedupeKey,
        };
    }

    /// <summary>
    /// SpecifyKind only relabels the value and never shifts its ticks, so stored times are read as
    /// UTC.
    /// </summary>
    private static DateTime EnsureUtc(DateTime value)
    {
        return value.Kind == DateTimeKind.Utc
            ? value
            : DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }

    /// <summary>
    /// For example, ticks 638000000000000000 and id 42 give the text "638000000000000000:42", which
    /// is then Base64-encoded. The invariant format keeps the digits independent of culture.
    /// </summary>
    private static string EncodeCursor(DateTime occurredAtUtc, long id)
    {
        var raw = FormattableString.Invariant($"{occurredAtUtc.ToUniversalTime().Ticks}:{id}");
        var bytes = System.Text.Encoding.UTF8.GetBytes(raw);
        return Convert.ToBase64String(bytes);
    }

    private static bool TryDecodeCursor(string? cursor, out DateTime occurredAtUtc, out long id)
    {
        occurredAtUtc = default;
        id = 0;

        if (string.IsNullOrWhiteSpace(cursor))
        {
            return false;
        }

        try
        {
            var raw = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(cursor));
            var parts = raw.Split(':', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // The cursor must split into exactly a ticks part and an id part.
            if (parts.Length != 2)
            {
                return false;
            }

            if (!long.TryParse(parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var ticks) ||
                !long.TryParse(parts[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out id))
            {
                return false;
            }

            occurredAtUtc = new DateTime(ticks, DateTimeKind.Utc);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Builds an expression tree of the form item.EventType == "a" || item.EventType == "b" that
    /// LinqToDB can translate into SQL. Distinct removes repeated types first.
    /// </summary>
    private static Expression<Func<ShardedHeroHistoryRecord, bool>> BuildEventTypePredicate(
        IReadOnlyList<HeroHistoryEventType> eventTypes)
    {
        var item = Expression.Parameter(typeof(ShardedHeroHistoryRecord), "item");
        var property = Expression.Property(item, nameof(ShardedHeroHistoryRecord.EventType));
        Expression? predicate = null;

        foreach (var eventType in eventTypes.Distinct())
        {
            var constant = Expression.Constant(eventType.ToWireName());
            var currentPredicate = Expression.Equal(property, constant);
            predicate = predicate is null
                ? currentPredicate
                : Expression.OrElse(predicate, currentPredicate);
        }

        // An empty list produces a predicate that is always true. QueryAsync calls this method
        // only when at least one type is given.
        predicate ??= Expression.Constant(true);

        return Expression.Lambda<Func<ShardedHeroHistoryRecord, bool>>(predicate, item);
    }

    /// <summary>
    /// Walks the inner exception chain. SQLite result code 19 is SQLITE_CONSTRAINT, which also
    /// covers NOT NULL and CHECK failures, so those rows are skipped and counted as duplicates as
    /// well.
    /// </summary>
    private static bool IsUniqueConstraintViolation(Exception exception)
    {
        for (var current = exception; current is not null; current = current.InnerException)
        {
            if (current is SqliteException sqliteException && sqliteException.SqliteErrorCode == 19)
            {
                return true;
            }

            // Also matches by message text, for failures that reach here without a SqliteException
            // in the chain.
            if (current.Message.Contains("UNIQUE constraint failed", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
