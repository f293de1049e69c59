/*
 * Stores and reads timeline events across SQLite shard databases, choosing each event's shard from
 * its occurrence time through the shard resolver. Writes are grouped by shard and inserted one at
 * a time inside a per-shard transaction, and unique-constraint failures are counted as duplicates
 * instead of errors. Paged queries visit every shard that overlaps the time range, take up to
 * pageSize+1 newest rows from each, merge them in memory under the same descending order, and
 * return an opaque cursor built from the last row's sort key. The daily summary loads every row in
 * a half-open range from shard files that exist, then derives counts, per-project activity and top
 * sessions in memory from event codes and metadata JSON.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.HistoricalTimeline.Infrastructure;
using CalsaBex.HistoricalTimeline.Routing;

namespace CalsaBex.HistoricalTimeline.Repositories;

public sealed class SqliteHistoricalTimelineRepository : IHistoricalTimelineRepository
{
    /// <summary>
    /// Opens a database context for a shard key. Its BuildShardPath gives the file path, which the
    /// summary checks before connecting.
    /// </summary>
    private readonly ShardedHistoricalTimelineConnectionFactory _connectionFactory;
    /// <summary>
    /// Maps a single timestamp to a shard key for writes, and a time range to the list of
    /// overlapping shards for reads.
    /// </summary>
    private readonly WeeklyTimelineShardResolver _shardResolver;
    private readonly ILogger<SqliteHistoricalTimelineRepository> _logger;

    public SqliteHistoricalTimelineRepository(
        ShardedHistoricalTimelineConnectionFactory connectionFactory,
        WeeklyTimelineShardResolver shardResolver,
        ILogger<SqliteHistoricalTimelineRepository> logger)
    {
        _connectionFactory = connectionFactory;
        _shardResolver = shardResolver;
        _logger = logger;
    }

    public async Task<HistoricalTimelineBatchRecordResult> RecordBatchAsync(
        IReadOnlyCollection<HistoricalTimelineEventWriteModel> events,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(events);

        // An empty batch returns a default result without opening any shard.
        if (events.Count == 0)
        {
            return new HistoricalTimelineBatchRecordResult();
        }

        var insertedCount = 0;
        var insertedEventIds = new List<string>(events.Count);
        // Grouping uses the raw OccurredAtUtc, while the stored value is later passed through
        // EnsureUtc in ToRecord. Keys are compared ordinally, so one connection serves each
        // distinct shard key.
        var groupedByShard = events.GroupBy(
            item => _shardResolver.ResolveShard(item.OccurredAtUtc).Key,
            StringComparer.Ordinal);

        foreach (var shardGroup in groupedByShard)
        {
            // Each shard gets its own connection, disposed at the end of its loop iteration.
            await using var db = await _connectionFactory.CreateAsync(shardGroup.Key, cancellationToken);
            // Atomicity is per shard only. If a later shard throws, shards committed earlier in
            // the loop stay committed and the exception reaches the caller.
            await db.BeginTransactionAsync(cancellationToken);
            try
            {
                foreach (var item in shardGroup)
                {
                    // A duplicate returns 0 and does not end the loop, so the remaining events in
                    // the shard are still inserted.
                    var affected = await InsertOrIgnoreAsync(db, item, cancellationToken);
                    if (affected > 0)
                    {
                        insertedCount += 1;
                        insertedEventIds.Add(item.EventId);
                    }
                }

                await db.CommitTransactionAsync(cancellationToken);
            }
            catch
            {
                // Any failure other than a caught duplicate rolls back this shard's inserts before
                // the exception is rethrown.
                await db.RollbackTransactionAsync(cancellationToken);
                throw;
            }

            // The logged count is the number of events routed to the shard, including those
            // ignored as duplicates.
            _logger.LogInformation(
                "Recorded {Count} historical timeline events into shard {ShardKey}",
                shardGroup.Count(),
                shardGroup.Key);
        }

        // DuplicateCount is derived rather than tracked. For example, 10 requested and 7 inserted
        // gives 3 duplicates.
        return new HistoricalTimelineBatchRecordResult
        {
            RequestedCount = events.Count,
            InsertedCount = insertedCount,
            DuplicateCount = Math.Max(0, events.Count - insertedCount),
            InsertedEventIds = insertedEventIds
        };
    }

    public async Task<HistoricalTimelineQueryResult> QueryAsync(
        HistoricalTimelineQuery query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Out-of-range sizes are pulled into 1..200. For example, 0 becomes 1 and 500 becomes 200.
        var pageSize = Math.Clamp(query.PageSize, 1, 200);
        // With no bounds given, the range is the 30 days ending now. Both ends are inclusive in
        // the shard filter below.
        var rangeEndUtc = EnsureUtc(query.RangeEndUtc ?? DateTime.UtcNow);
        var rangeStartUtc = EnsureUtc(query.RangeStartUtc ?? rangeEndUtc.AddDays(-30));
        if (rangeEndUtc < rangeStartUtc)
        {
            throw new ArgumentException("Range end must be greater than or equal to range start.");
        }

        // The return value is ignored. A missing or malformed cursor leaves all three outputs
        // null, so the query silently starts from the newest page.
        TryDecodeCursor(query.Cursor, out var cursorOccurredAtUtc, out var cursorCreatedAtUtc, out var cursorEventId);

        var shardRows = new List<ShardedHistoricalTimelineRecord>();
        var overlappingShards = _shardResolver.GetOverlappingShards(rangeStartUtc, rangeEndUtc);

        foreach (var shard in overlappingShards)
        {
            await using var db = await _connectionFactory.CreateAsync(shard.Key, cancellationToken);

            // The time filter is reapplied per shard because a shard can extend beyond the
            // requested range.
            var shardQuery = db.GetTable<ShardedHistoricalTimelineRecord>()
                .Where(item => item.OccurredAtUtc >= rangeStartUtc && item.OccurredAtUtc <= rangeEndUtc);

            // Blank filters are skipped rather than matched against empty values.
            if (!string.IsNullOrWhiteSpace(query.EntityType))
            {
                shardQuery = shardQuery.Where(item => item.EntityType == query.EntityType);
            }

            if (!string.IsNullOrWhiteSpace(query.EntityId))
            {
                shardQuery = shardQuery.Where(item => item.EntityId == query.EntityId);
            }

            if (!string.IsNullOrWhiteSpace(query.ProjectId))
            {
                shardQuery = shardQuery.Where(item => item.ScopeProjectId == query.ProjectId);
            }

            if (!string.IsNullOrWhiteSpace(query.SessionId))
            {
                shardQuery = shardQuery.Where(item => item.ScopeSessionId == query.SessionId);
            }

            // This is keyset paging on the tuple (OccurredAtUtc, CreatedAtUtc, EventId) in
            // descending order. Only rows strictly after the cursor row in that order pass, so the
            // cursor row itself is excluded. Rows with the same occurrence time are split by
            // creation time, then by ordinal EventId.
            if (cursorOccurredAtUtc.HasValue && cursorCreatedAtUtc.HasValue && cursorEventId is not null)
            {
                var occurredAtUtc = cursorOccurredAtUtc.Value;
                var createdAtUtc = cursorCreatedAtUtc.Value;
                var eventId = cursorEventId;
                shardQuery = shardQuery.Where(item =>
                    item.OccurredAtUtc < occurredAtUtc
                    || (item.OccurredAtUtc == occurredAtUtc && item.CreatedAtUtc < createdAtUtc)
                    || (item.OccurredAtUtc == occurredAtUtc && item.CreatedAtUtc == createdAtUtc && string.CompareOrdinal(item.EventId, eventId) < 0));
            }

            // Each shard returns pageSize+1 rows. Any row in the global top pageSize+1 must also
            // rank within its own shard's top pageSize+1, so the merge cannot miss one.
            var pageSource = shardQuery
                .OrderByDescending(item => item.OccurredAtUtc)
                .ThenByDescending(item => item.CreatedAtUtc)
                .ThenByDescending(item => item.EventId)
                .Take(pageSize + 1);

            var pageRows = await pageSource.ToListAsync(cancellationToken);
            shardRows.AddRange(pageRows);
        }

        // The merge repeats the per-shard order. Ordinal EventId comparison here matches the
        // string.CompareOrdinal test in the cursor filter.
        var mergedRows = shardRows
            .OrderByDescending(item => item.OccurredAtUtc)
            .ThenByDescending(item => item.CreatedAtUtc)
            .ThenByDescending(item => item.EventId, StringComparer.Ordinal)
            .Take(pageSize + 1)
            .ToList();

        // The extra row only signals that more data exists. For example, with pageSize 50 and 51
        // merged rows, 50 are returned and the cursor comes from the 50th.
        var hasMore = mergedRows.Count > pageSize;
        var page = hasMore ? mergedRows.Take(pageSize).ToList() : mergedRows;
        var nextCursor = hasMore && page.Count > 0
            ? EncodeCursor(page[^1].OccurredAtUtc, page[^1].CreatedAtUtc, page[^1].EventId)
            : null;

        return new HistoricalTimelineQueryResult
        {
            Items = page.Select(MapToDomain).ToList(),
            HasMore = hasMore,
            NextCursor = nextCursor
        };
    }

    public async Task<HistoricalTimelineDailyActivitySummary> QueryDailyActivitySummaryAsync(
        DateTime rangeStartUtc,
        DateTime rangeEndUtc,
        CancellationToken cancellationToken = default)
    {
        // SpecifyKind relabels without converting. A Local input keeps its clock value and is
        // treated as UTC, unlike EnsureUtc, which converts it.
        rangeStartUtc = DateTime.SpecifyKind(rangeStartUtc, DateTimeKind.Utc);
        rangeEndUtc = DateTime.SpecifyKind(rangeEndUtc, DateTimeKind.Utc);

        // The range is half-open [start, end). Subtracting one tick keeps a shard that begins
        // exactly at rangeEndUtc out of the list.
        var overlappingShards = _shardResolver.GetOverlappingShards(rangeStartUtc, rangeEndUtc.AddTicks(-1));
        var events = new List<ShardedHistoricalTimelineRecord>();

        foreach (var shard in overlappingShards)
        {
            var shardPath = _connectionFactory.BuildShardPath(shard.Key);
            // Shards without a database file are skipped before any connection is made.
            if (!File.Exists(shardPath))
            {
                continue;
            }

            await using var db = await _connectionFactory.CreateAsync(shard.Key, cancellationToken);
            // All matching rows are loaded into memory. Every count below is computed client-side
            // over this list.
            var shardRows = await db.GetTable<ShardedHistoricalTimelineRecord>()
                .Where(item => item.OccurredAtUtc >= rangeStartUtc && item.OccurredAtUtc < rangeEndUtc)
                .ToListAsync(cancellationToken);
            events.AddRange(shardRows);
        }

        var proposalEvents = events
            .Where(item => ProposalLifecycleCodes.Contains(item.Code))
            .ToList();
        var sessionCreatedEvents = events
            .Where(item => string.Equals(item.Code, "session.created", StringComparison.Ordinal))
            .ToList();

        // The session type comes from each event's "sessionType" metadata key and is null when
        // that key is absent.
        var createdSessionTypes = sessionCreatedEvents
            .Select(item => ResolveSessionType(item))
            .ToList();

        // An event belongs to a session through ScopeSessionId. Failing that, session lifecycle
        // events use their EntityId. Events with neither are left out of highlights.
        var highlightSessions = events
            .Select(item => new
            {
                Event = item,
                SessionId = ResolveSessionId(item)
            })
            .Where(item => !string.IsNullOrWhiteSpace(item.SessionId))
            .GroupBy(item => item.SessionId!, StringComparer.Ordinal)
            .Select(group =>
            {
                // Ordering oldest first lets ResolveLatestMetadata scan from the end and pick the
                // newest value.
                var ordered = group
                    .OrderBy(item => item.Event.OccurredAtUtc)
                    .ThenBy(item => item.Event.CreatedAtUtc)
                    .ThenBy(item => item.Event.EventId, StringComparer.Ordinal)
                    .ToList();
                var metadata = ordered
                    .Select(item => ParseMetadata(item.Event.MetadataJson))
                    .ToList();

                // Title prefers "sessionTitle" over "title" within the same event, but a newer
                // event's "title" beats an older event's "sessionTitle".
                return new HistoricalTimelineHighlightSession
                {
                    SessionId = group.Key,
                    Title = ResolveLatestMetadata(metadata, "sessionTitle", "title"),
                    SessionCode = ResolveLatestMetadata(metadata, "sessionCode"),
                    SessionType = ResolveLatestMetadata(metadata, "sessionType"),
                    ProposalName = ResolveLatestMetadata(metadata, "proposalName"),
                    ActivityCount = ordered.Count,
                    CompletedAssistanceCount = ordered.Count(item => string.Equals(item.Event.Code, "agent.completed", StringComparison.Ordinal)),
                    ProposalExecutedCount = ordered.Count(item => string.Equals(item.Event.Code, "proposal.executed", StringComparison.Ordinal)),
                    LastActivityAtUtc = EnsureUtc(ordered[^1].Event.OccurredAtUtc)
                };
            })
            .OrderByDescending(item => item.ActivityCount)
            .ThenByDescending(item => item.LastActivityAtUtc)
            .ThenBy(item => item.SessionId, StringComparer.Ordinal)
            .Take(5)
            .ToList();

        var projectActivities = BuildProjectActivities(events);

        return new HistoricalTimelineDailyActivitySummary
        {
            SessionCreatedCount = sessionCreatedEvents.Count,
            ChatSessionCreatedCount = createdSessionTypes.Count(type => string.Equals(type, "Chat", StringComparison.OrdinalIgnoreCase)),
            ProposalSessionCreatedCount = createdSessionTypes.Count(type => string.Equals(type, "Proposal", StringComparison.OrdinalIgnoreCase)),
            ProposalCount = proposalEvents
                .Select(item => item.EntityId)
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Distinct(StringComparer.Ordinal)
                .Count(),
            ProposalGeneratedCount = events.Count(item => string.Equals(item.Code, "proposal.generated", StringComparison.Ordinal)),
            ProposalExecutedCount = events.Count(item => string.Equals(item.Code, "proposal.executed", StringComparison.Ordinal)),
            ProposalArchivedCount = events.Count(item => string.Equals(item.Code, "proposal.archived", StringComparison.Ordinal)),
            AssistanceCompletedCount = events.Count(item => string.Equals(item.Code, "agent.completed", StringComparison.Ordinal)),
            AssistanceFailedCount = events.Count(item => string.Equals(item.Code, "agent.failed", StringComparison.Ordinal)),
            ActiveProjectCount = projectActivities.Count,
            NewProjectCount = events.Count(item => string.Equals(item.Code, "project.created", StringComparison.Ordinal)),
            ProjectActivities = projectActivities,
            HighlightSessions = highlightSessions
        };
    }

    /// <summary>
    /// Only events that carry a project scope and a code in ProjectActivityCodes are grouped.
    /// NewProjectCount in the summary, by contrast, counts every project.created event, scoped or
    /// not.
    /// </summary>
    private static IReadOnlyList<HistoricalTimelineProjectActivity> BuildProjectActivities(
        IReadOnlyList<ShardedHistoricalTimelineRecord> events)
    {
        return events
            .Where(item => !string.IsNullOrWhiteSpace(item.ScopeProjectId) && ProjectActivityCodes.Contains(item.Code))
            .GroupBy(item => item.ScopeProjectId!, StringComparer.Ordinal)
            .Select(group =>
            {
                // Oldest-first order makes the latest non-blank "projectName" win.
                var ordered = group
                    .OrderBy(item => item.OccurredAtUtc)
                    .ThenBy(item => item.CreatedAtUtc)
                    .ThenBy(item => item.EventId, StringComparer.Ordinal)
                    .ToList();
                var metadata = ordered
                    .Select(item => ParseMetadata(item.MetadataJson))
                    .ToList();

                return new HistoricalTimelineProjectActivity
                {
                    ProjectId = group.Key,
                    ProjectName = ResolveLatestMetadata(metadata, "projectName"),
                    ActivityCount = ordered.Count,
                    SessionCreatedCount = ordered.Count(item => string.Equals(item.Code, "session.created", StringComparison.Ordinal)),
                    ProposalCount = ordered
                        .Where(item => ProposalLifecycleCodes.Contains(item.Code))
                        .Select(item => item.EntityId)
                        .Where(item => !string.IsNullOrWhiteSpace(item))
                        .Distinct(StringComparer.Ordinal)
                        .Count(),
                    AssistanceCompletedCount = ordered.Count(item => string.Equals(item.Code, "agent.completed", StringComparison.Ordinal)),
                    AssistanceFailedCount = ordered.Count(item => string.Equals(item.Code, "agent.failed", StringComparison.Ordinal))
                };
            })
            .OrderByDescending(item => item.ActivityCount)
            .ThenBy(item => item.ProjectId, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// A present but blank "sessionType" value is returned as is and matches neither Chat nor
    /// Proposal.
    /// </summary>
    private static string? ResolveSessionType(ShardedHistoricalTimelineRecord item)
    {
        var metadata = ParseMetadata(item.MetadataJson);
        return metadata.TryGetValue("sessionType", out var sessionType)
            ? sessionType
            : null;
    }

    /// <summary>
    /// The explicit session scope wins over the entity id, even on session lifecycle events.
    /// </summary>
    private static string? ResolveSessionId(ShardedHistoricalTimelineRecord item)
    {
        if (!string.IsNullOrWhiteSpace(item.ScopeSessionId))
        {
            return item.ScopeSessionId;
        }

        return item.Code is "session.created"
            or "session.archived"
            or "session.deleted"
            ? item.EntityId
            : null;
    }

    /// <summary>
    /// Always returns a case-insensitive dictionary. Blank input, a non-object root and malformed
    /// JSON all yield an empty one rather than an error.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ParseMetadata(string? metadataJson)
    {
        if (string.IsNullOrWhiteSpace(metadataJson))
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        try
        {
            using var document = JsonDocument.Parse(metadataJson);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in document.RootElement.EnumerateObject())
            {
                // Null-valued properties are left out, so they cannot hide an older non-null value
                // in ResolveLatestMetadata.
                if (property.Value.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
                {
                    continue;
                }

                // Strings are unwrapped. Numbers, arrays and objects keep their JSON text, so 42
                // becomes "42". Keys differing only in case overwrite one another, and the later
                // property wins.
                values[property.Name] = property.Value.ValueKind == JsonValueKind.String
                    ? property.Value.GetString() ?? string.Empty
                    : property.Value.ToString();
            }

            return values;
        }
        catch (JsonException)
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Scans events from newest to oldest and tries keys in the given order within each event,
    /// skipping blank values. For example, with keys ("sessionTitle", "title"), a newest event
    /// holding only "title": "B" returns "B".
    /// </summary>
    private static string? ResolveLatestMetadata(
        IReadOnlyList<IReadOnlyDictionary<string, string>> metadata,
        params string[] keys)
    {
        for (var index = metadata.Count - 1; index >= 0; index--)
        {
            foreach (var key in keys)
            {
                if (metadata[index].TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Reports 1 for an insert and 0 for a unique-constraint duplicate. Any other exception
    /// propagates and triggers the caller's rollback.
    /// </summary>
    private static async Task<int> InsertOrIgnoreAsync(
        ShardedHistoricalTimelineDbContext db,
        HistoricalTimelineEventWriteModel item,
        CancellationToken cancellationToken)
    {
        try
        {
            await db.InsertAsync(ToRecord(item), token: cancellationToken);
            return 1;
        }
        catch (Exception ex) when (IsUniqueConstraintViolation(ex))
        {
            return 0;
        }
    }

    /// <summary>
    /// A default CreatedAtUtc is replaced with the current UTC time. Blank metadata is stored as
    /// "{}" so later parsing sees an empty object.
    /// </summary>
    private static ShardedHistoricalTimelineRecord ToRecord(HistoricalTimelineEventWriteModel item)
    {
        return new ShardedHistoricalTimelineRecord
        {
            EventId = item.EventId,
            DedupeKey = item.DedupeKey,
            OccurredAtUtc = EnsureUtc(item.OccurredAtUtc),
            CreatedAtUtc = EnsureUtc(item.CreatedAtUtc == default ? DateTime.UtcNow : item.CreatedAtUtc),
            EntityType = item.EntityType,
            EntityId = item.EntityId,
            ScopeProjectId = item.ScopeProjectId,
            ScopeSessionId = item.ScopeSessionId,
            Code = item.Code,
            MetadataJson = string.IsNullOrWhiteSpace(item.MetadataJson) ? "{}" : item.MetadataJson,
            Source = item.Source,
            ActorId = item.ActorId,
            CorrelationId = item.CorrelationId
        };
    }

    /// <summary>
    /// EnsureUtc marks read-back timestamps as UTC. Values with Unspecified kind are relabeled, not
    /// shifted.
    /// </summary>
    private static HistoricalTimelineEvent MapToDomain(ShardedHistoricalTimelineRecord record)
    {
        return new HistoricalTimelineEvent
        {
            EventId = record.EventId,
            DedupeKey = record.DedupeKey,
            OccurredAtUtc = EnsureUtc(record.OccurredAtUtc),
            CreatedAtUtc = EnsureUtc(record.CreatedAtUtc),
            EntityType = record.EntityType,
            EntityId = record.EntityId,
            ScopeProjectId = record.ScopeProjectId,
            ScopeSessionId = record.ScopeSessionId,
            Code = record.Code,
            MetadataJson = record.MetadataJson,
            Source = record.Source,
            ActorId = record.ActorId,
            CorrelationId = record.CorrelationId
        };
    }

    /// <summary>
    /// Utc values pass through unchanged. Local values are converted by their offset. Unspecified
    /// values are assumed to already be UTC and only relabeled.
    /// </summary>
    private static DateTime EnsureUtc(DateTime value)
    {
        return value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
        };
    }

    /// <summary>
    /// The cursor is "occurredTicks:createdTicks:eventId" in UTF-8, then Base64. Invariant
    /// formatting keeps the tick numbers culture-independent.
    /// </summary>
    private static string EncodeCursor(DateTime occurredAtUtc, DateTime createdAtUtc, string eventId)
    {
        var raw = FormattableString.Invariant($"{EnsureUtc(occurredAtUtc).Ticks}:{EnsureUtc(createdAtUtc).Ticks}:{eventId}");
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(raw));
    }

    /// <summary>
    /// The outputs are reset to null first, so every false return leaves no partial cursor behind.
    /// </summary>
    private static bool TryDecodeCursor(
        string? cursor,
        out DateTime? occurredAtUtc,
        out DateTime? createdAtUtc,
        out string? eventId)
    {
        occurredAtUtc = null;
        createdAtUtc = null;
        eventId = null;
        if (string.IsNullOrWhiteSpace(cursor))
        {
            return false;
        }

        try
        {
            // Invalid Base64 raises FormatException, which is caught below and reported as false.
            var raw = Encoding.UTF8.GetString(Convert.FromBase64String(cursor));
            // Splitting into at most three parts keeps any colons inside the event id. TrimEntries
            // also trims whitespace around the id.
            var parts = raw.Split(':', 3, StringSplitOptions.TrimEntries);
            if (parts.Length != 3)
            {
                return false;
            }

            if (!long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var occurredTicks)
                || !long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var createdTicks))
            {
                return false;
            }

            occurredAtUtc = new DateTime(occurredTicks, DateTimeKind.Utc);
            createdAtUtc = new DateTime(createdTicks, DateTimeKind.Utc);
            eventId = parts[2];
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }
    /// <summary>
    /// Walks the exception and its inner exceptions, since the data layer can wrap the provider's
    /// exception.
    /// </summary>
    private static bool IsUniqueConstraintViolation(Exception exception)
    {
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            // 19 is SQLite's constraint-failure result code, which covers any constraint, not only
            // uniqueness.
            if (current is SqliteException sqliteException
                && sqliteException.SqliteErrorCode == 19)
            {
                return true;
            }

            if (string.Equals(current.GetType().FullName, "System.Data.SQLite.SQLiteException", StringComparison.Ordinal)
                && current.Message.Contains("UNIQUE constraint failed", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Any exception type whose message carries SQLite's unique-failure text also counts.
            if (current.Message.Contains("UNIQUE constraint failed", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Codes that mark a proposal's lifecycle. Their EntityId is taken as the proposal id when
    /// counting distinct proposals.
    /// </summary>
    private static readonly HashSet<string> ProposalLifecycleCodes = new(StringComparer.Ordinal)
    {
        "proposal.optimized",
        "proposal.generated",
        "proposal.executed",
        "proposal.archived"
    };

    /// <summary>
    /// Codes counted toward a project's activity. Events with any other code are excluded from
    /// project groups and ActiveProjectCount.
    /// </summary>
    private static readonly HashSet<string> ProjectActivityCodes = new(StringComparer.Ordinal)
    {
        "project.created",
        "session.created",
        "session.archived",
        "session.deleted",
        "proposal.optimized",
        "proposal.generated",
        "proposal.executed",
        "proposal.archived",
        "agent.completed",
        "agent.failed"
    };
}
