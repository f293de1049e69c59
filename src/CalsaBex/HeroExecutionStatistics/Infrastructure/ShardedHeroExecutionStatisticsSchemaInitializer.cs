using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HeroExecutionStatistics.Options;

namespace CalsaBex.HeroExecutionStatistics.Infrastructure;

public class ShardedHeroExecutionStatisticsSchemaInitializer
{
    private readonly ILogger<ShardedHeroExecutionStatisticsSchemaInitializer> _logger;
    private readonly HeroExecutionStatisticsOptions _options;

    public ShardedHeroExecutionStatisticsSchemaInitializer(
        IOptions<HeroExecutionStatisticsOptions> options,
        ILogger<ShardedHeroExecutionStatisticsSchemaInitializer> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    public async Task InitializeAsync(string connectionString, CancellationToken cancellationToken = default)
    {
        // The path is read back from the connection string, so it is the file path the factory
        // built.
        var dbPath = new SqliteConnectionStringBuilder(connectionString).DataSource;
        var directory = Path.GetDirectoryName(dbPath);
        // A bare file name has an empty directory part, which is skipped.
        if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        await ApplyConnectionPragmasAsync(connection, cancellationToken);

        // IF NOT EXISTS leaves an existing table as it is, so a changed column list here is not
        // applied to shard files that already exist.
        const string createTable = @"
            CREATE TABLE IF NOT EXISTS HeroExecutionStatistics (
                ExecutionMessageId TEXT NOT NULL PRIMARY KEY,
                HeroId TEXT NULL,
                ToolCallCount INTEGER NOT NULL,
                InputTokens INTEGER NOT NULL,
                CacheInputTokens INTEGER NOT NULL,
                OutputTokens INTEGER NOT NULL,
                CacheOutputTokens INTEGER NOT NULL,
                TotalDurationMs INTEGER NOT NULL,
                Provider TEXT NULL,
                Model TEXT NULL,
                CreatedAtUtc TEXT NOT NULL,
                CompletedAtUtc TEXT NOT NULL
            );
        ";

        // The battle report reads by completion time, per hero or across all heroes.
        const string heroCompletedIndex = @"
            CREATE INDEX IF NOT EXISTS IX_HeroExecutionStatistics_HeroId_CompletedAtUtc
            ON HeroExecutionStatistics(HeroId, CompletedAtUtc);
        ";

        // The composite index leads with HeroId, so reads across all heroes ordered by completion
        // time need this separate index.
        const string completedIndex = @"
            CREATE INDEX IF NOT EXISTS IX_HeroExecutionStatistics_CompletedAtUtc
            ON HeroExecutionStatistics(CompletedAtUtc);
        ";

        // The table is created first because both indexes refer to it.
        await ExecuteNonQueryAsync(connection, createTable, cancellationToken);
        await ExecuteNonQueryAsync(connection, heroCompletedIndex, cancellationToken);
        await ExecuteNonQueryAsync(connection, completedIndex, cancellationToken);

        _logger.LogInformation("Initialized hero execution statistics shard database at {Path}", dbPath);
    }

    public async Task ApplyConnectionPragmasAsync(SqliteConnection connection, CancellationToken cancellationToken = default)
    {
        // SQLite keeps journal_mode=WAL in the database file once it is set, while
        // synchronous=NORMAL applies only to the current connection.
        if (_options.UseWalMode)
        {
            await ExecuteNonQueryAsync(connection, "PRAGMA journal_mode=WAL;", cancellationToken);
            await ExecuteNonQueryAsync(connection, "PRAGMA synchronous=NORMAL;", cancellationToken);
        }

        // A negative setting is clamped to 0, which turns off waiting, so a locked database fails
        // at once; the default of 5000 waits up to five seconds.
        await ExecuteNonQueryAsync(
            connection,
            $"PRAGMA busy_timeout={Math.Max(_options.BusyTimeoutMs, 0)};",
            cancellationToken);
    }

    private static async Task ExecuteNonQueryAsync(SqliteConnection connection, string sql, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
