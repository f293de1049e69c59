using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HistoricalTimeline.Options;

namespace CalsaBex.HistoricalTimeline.Infrastructure;

public sealed class ShardedHistoricalTimelineSchemaInitializer
{
    private readonly HistoricalTimelineOptions _options;
    private readonly ILogger<ShardedHistoricalTimelineSchemaInitializer> _logger;

    public ShardedHistoricalTimelineSchemaInitializer(
        IOptions<HistoricalTimelineOptions> options,
        ILogger<ShardedHistoricalTimelineSchemaInitializer> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    public async Task InitializeAsync(string connectionString, CancellationToken cancellationToken = default)
    {
        var dbPath = ExtractFilePath(connectionString);
        // For "Data Source=./saves/save0/data/historical-timeline/2.db" the path is
        // "./saves/save0/data/historical-timeline/2.db", and its folder is created when absent. A
        // bare file name gives an empty directory, so nothing is created.
        var directory = Path.GetDirectoryName(dbPath);
        if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        var connection = new SqliteConnection(connectionString);
        await using var _ = connection;

        await connection.OpenAsync(cancellationToken);
        await ApplyConnectionPragmasAsync(connection, cancellationToken);

        const string createTable = @"
            CREATE TABLE IF NOT EXISTS timeline_events (
                id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                event_id TEXT NOT NULL,
                dedupe_key TEXT NOT NULL,
                occurred_at_utc TEXT NOT NULL,
                created_at_utc TEXT NOT NULL,
                entity_type TEXT NOT NULL,
                entity_id TEXT NOT NULL,
                scope_project_id TEXT NULL,
                scope_session_id TEXT NULL,
                code TEXT NOT NULL,
                metadata_json TEXT NOT NULL,
                source TEXT NULL,
                actor_id TEXT NULL,
                correlation_id TEXT NULL
            );
        ";

        const string uniqueDedupeIndex = @"
            CREATE UNIQUE INDEX IF NOT EXISTS IX_timeline_events_dedupe_key
            ON timeline_events(dedupe_key);
        ";

        // A second unique index, so event_id and dedupe_key each reject a repeated value on their
        // own.
        const string uniqueEventIdIndex = @"
            CREATE UNIQUE INDEX IF NOT EXISTS IX_timeline_events_event_id
            ON timeline_events(event_id);
        ";

        // The cursor indexes share one ordering: occurred_at_utc, then created_at_utc, then
        // event_id, all descending. This lets newest-first reads by entity, by project, by session
        // or across the whole shard run in index order with a full tie-break.
        const string entityCursorIndex = @"
            CREATE INDEX IF NOT EXISTS IX_timeline_events_entity_type_entity_id_occurred_created
            ON timeline_events(entity_type, entity_id, occurred_at_utc DESC, created_at_utc DESC, event_id DESC);
        ";

        const string projectCursorIndex = @"
            CREATE INDEX IF NOT EXISTS IX_timeline_events_project_occurred_created
            ON timeline_events(scope_project_id, occurred_at_utc DESC, created_at_utc DESC, event_id DESC);
        ";

        const string sessionCursorIndex = @"
            CREATE INDEX IF NOT EXISTS IX_timeline_events_session_occurred_created
            ON timeline_events(scope_session_id, occurred_at_utc DESC, created_at_utc DESC, event_id DESC);
        ";

        const string worldCursorIndex = @"
            CREATE INDEX IF NOT EXISTS IX_timeline_events_occurred_created
            ON timeline_events(occurred_at_utc DESC, created_at_utc DESC, event_id DESC);
        ";

        // The table statement runs first because each index refers to it.
        await ExecuteNonQueryAsync(connection, createTable, cancellationToken);
        await ExecuteNonQueryAsync(connection, uniqueDedupeIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, uniqueEventIdIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, entityCursorIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, projectCursorIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, sessionCursorIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, worldCursorIndex, cancellationToken);

        _logger.LogInformation("Initialized historical timeline shard database at {Path}", dbPath);
    }

    public async Task ApplyConnectionPragmasAsync(SqliteConnection connection, CancellationToken cancellationToken = default)
    {
        // WAL mode persists in the file, but synchronous and busy_timeout apply only to this
        // connection, hence the repeat on each open.
        if (_options.UseWalMode)
        {
            await ExecuteNonQueryAsync(connection, "PRAGMA journal_mode=WAL;", cancellationToken);
            await ExecuteNonQueryAsync(connection, "PRAGMA synchronous=NORMAL;", cancellationToken);
        }

        // A BusyTimeoutMs below zero becomes 0. The default of 5000 waits up to five seconds on a
        // locked database before failing.
        await ExecuteNonQueryAsync(
            connection,
            $"PRAGMA busy_timeout={Math.Max(_options.BusyTimeoutMs, 0)};",
            cancellationToken);
    }

    /// <summary>
    /// Removes the "Data Source=" text in any letter case, then surrounding spaces and trailing
    /// semicolons.
    /// </summary>
    private static string ExtractFilePath(string connectionString)
        => connectionString.Replace("Data Source=", string.Empty, StringComparison.OrdinalIgnoreCase).Trim().TrimEnd(';');

    private static async Task ExecuteNonQueryAsync(SqliteConnection connection, string sql, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
