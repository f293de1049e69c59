using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Orleans.Storage;

/// <summary>
/// Initializes the schema for Orleans grain shard databases.
/// </summary>
public class SqliteGrainShardSchemaInitializer
{
    private readonly ILogger<SqliteGrainShardSchemaInitializer> _logger;
    private readonly SqliteGrainStorageOptions _options;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqliteGrainShardSchemaInitializer"/> class.
    /// </summary>
    /// <param name="options">Orleans grain storage options.</param>
    /// <param name="logger">Logger.</param>
    public SqliteGrainShardSchemaInitializer(
        IOptions<SqliteGrainStorageOptions> options,
        ILogger<SqliteGrainShardSchemaInitializer> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    /// <summary>
    /// Initializes a shard database schema.
    /// </summary>
    /// <param name="connectionString">The shard connection string.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task representing the initialization operation.</returns>
    public async Task InitializeAsync(
        string connectionString,
        CancellationToken cancellationToken = default)
    {
        // For example, "Data Source=shards/grains-07.db" yields "shards/grains-07.db".
        var dbPath = ExtractFilePath(connectionString);
        var directory = Path.GetDirectoryName(dbPath);

        // A bare file name has an empty directory part, so nothing is created and the file is
        // resolved against the working directory.
        if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        // WAL is set only when UseWalMode is on; otherwise the file keeps whatever journal mode it
        // already has.
        if (_options.UseWalMode)
        {
            await ExecuteNonQueryAsync(connection, "PRAGMA journal_mode=WAL;", cancellationToken);
        }

        await ExecuteNonQueryAsync(connection, "PRAGMA synchronous=NORMAL;", cancellationToken);
        // A negative BusyTimeoutMs is clamped, so -500 becomes busy_timeout=0.
        await ExecuteNonQueryAsync(
            connection,
            $"PRAGMA busy_timeout={Math.Max(_options.BusyTimeoutMs, 0)};",
            cancellationToken);

        // GrainId is the primary key, so a shard holds at most one row per grain id string.
        await ExecuteNonQueryAsync(
            connection,
            """
            CREATE TABLE IF NOT EXISTS GrainState (
                GrainId TEXT PRIMARY KEY,
                GrainType TEXT NOT NULL,
                StateData TEXT NOT NULL,
                ETag TEXT NOT NULL,
                LastUpdated TEXT NULL
            );
        """,
            cancellationToken);

        await ExecuteNonQueryAsync(
            connection,
            """
            CREATE INDEX IF NOT EXISTS idx_GrainState_GrainType
            ON GrainState(GrainType);
        """,
            cancellationToken);

        _logger.LogInformation(
            "Initialized Orleans grain shard database at {Path}",
            dbPath);
    }

    private static string ExtractFilePath(string connectionString)
    {
        // Removes every "Data Source=" occurrence, ignoring case, then trims whitespace and
        // trailing semicolons; any other connection-string keys would stay in the returned path.
        return connectionString
            .Replace("Data Source=", string.Empty, StringComparison.OrdinalIgnoreCase)
            .Trim()
            .TrimEnd(';');
    }

    /// <summary>
    /// Runs a single statement and discards its result; the command is disposed after each call.
    /// </summary>
    private static async Task ExecuteNonQueryAsync(
        SqliteConnection connection,
        string sql,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
