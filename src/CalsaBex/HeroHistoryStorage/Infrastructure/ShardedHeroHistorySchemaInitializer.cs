using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HeroHistoryStorage.Options;

namespace CalsaBex.HeroHistoryStorage.Infrastructure;

public class ShardedHeroHistorySchemaInitializer
{
    private readonly ILogger<ShardedHeroHistorySchemaInitializer> _logger;
    private readonly HeroHistoryStorageOptions _options;

    public ShardedHeroHistorySchemaInitializer(
        IOptions<HeroHistoryStorageOptions> options,
        ILogger<ShardedHeroHistorySchemaInitializer> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    public async Task InitializeAsync(string connectionString, CancellationToken cancellationToken = default)
    {
        // For "Data Source=./saves/save0/data/hero-history/3.db" this yields the path
        // "./saves/save0/data/hero-history/3.db" and the directory
        // "./saves/save0/data/hero-history". A bare file name has an empty directory part, so the
        // check skips creation.
        var dbPath = ExtractFilePath(connectionString);
        var directory = Path.GetDirectoryName(dbPath);
        if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        var connection = new SqliteConnection(connectionString);
        // Disposes the connection when the method exits, including when a statement throws.
        await using var _ = connection;

        await connection.OpenAsync(cancellationToken);
        await ApplyConnectionPragmasAsync(connection, cancellationToken);

        const string createTable = @"
            CREATE TABLE IF NOT EXISTS HeroHistoryEvents (
                Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                HeroId TEXT NOT NULL,
                EventType TEXT NOT NULL,
                OccurredAtUtc TEXT NOT NULL,
                SourceCategory TEXT NOT NULL,
                SourceId TEXT NULL,
                Summary TEXT NOT NULL,
                Status TEXT NULL,
                ExperienceDelta INTEGER NULL,
                LevelBefore INTEGER NULL,
                LevelAfter INTEGER NULL,
                PayloadJson TEXT NULL,
                DedupeKey TEXT NOT NULL
            );
        ";

        const string uniqueDedupeIndex = @"
            CREATE UNIQUE INDEX IF NOT EXISTS IX_HeroHistoryEvents_DedupeKey
            ON HeroHistoryEvents(DedupeKey);
        ";

        // Lets a single hero's events be read newest first, with Id breaking ties between rows
        // that share a timestamp.
        const string cursorIndex = @"
            CREATE INDEX IF NOT EXISTS IX_HeroHistoryEvents_HeroId_OccurredAtUtc_Id
            ON HeroHistoryEvents(HeroId, OccurredAtUtc DESC, Id DESC);
        ";

        const string eventTypeIndex = @"
            CREATE INDEX IF NOT EXISTS IX_HeroHistoryEvents_HeroId_EventType_OccurredAtUtc
            ON HeroHistoryEvents(HeroId, EventType, OccurredAtUtc DESC);
        ";

        const string sourceCategoryIndex = @"
            CREATE INDEX IF NOT EXISTS IX_HeroHistoryEvents_HeroId_SourceCategory_OccurredAtUtc
            ON HeroHistoryEvents(HeroId, SourceCategory, OccurredAtUtc DESC);
        ";

        // The table must exist before the indexes that refer to it, so it is created first.
        await ExecuteNonQueryAsync(connection, createTable, cancellationToken);
        await ExecuteNonQueryAsync(connection, uniqueDedupeIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, cursorIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, eventTypeIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, sourceCategoryIndex, cancellationToken);

        _logger.LogInformation("Initialized hero history shard database at {Path}", dbPath);
    }

    public async Task ApplyConnectionPragmasAsync(SqliteConnection connection, CancellationToken cancellationToken = default)
    {
        // journal_mode=WAL is stored in the database file, while synchronous and busy_timeout last
        // only for this connection. That is why every new connection repeats them.
        if (_options.UseWalMode)
        {
            await ExecuteNonQueryAsync(connection, "PRAGMA journal_mode=WAL;", cancellationToken);
            await ExecuteNonQueryAsync(connection, "PRAGMA synchronous=NORMAL;", cancellationToken);
        }

        // Negative settings are clamped, so BusyTimeoutMs = -1 becomes busy_timeout=0. The default
        // of 5000 makes a locked database be retried for up to five seconds.
        await ExecuteNonQueryAsync(
            connection,
            $"PRAGMA busy_timeout={Math.Max(_options.BusyTimeoutMs, 0)};",
            cancellationToken);
    }

    private static string ExtractFilePath(string connectionString)
        => connectionString.Replace("Data Source=", string.Empty, StringComparison.OrdinalIgnoreCase).Trim().TrimEnd(';');

    private static async Task ExecuteNonQueryAsync(SqliteConnection connection, string sql, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
