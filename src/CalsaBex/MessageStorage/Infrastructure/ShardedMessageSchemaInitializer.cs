using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.MessageStorage.Options;

namespace CalsaBex.MessageStorage.Infrastructure;

/// <summary>
/// 消息分片库 Schema 初始化器。
/// </summary>
public class ShardedMessageSchemaInitializer
{
    private readonly ILogger<ShardedMessageSchemaInitializer> _logger;
    private readonly MessageStorageOptions _options;

    public ShardedMessageSchemaInitializer(
        IOptions<MessageStorageOptions> options,
        ILogger<ShardedMessageSchemaInitializer> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    public async Task InitializeAsync(string connectionString, CancellationToken cancellationToken = default)
    {
        // The path is recovered by text from the connection string, so only a plain Data
        // Source=path string yields a usable path.
        var dbPath = ExtractFilePath(connectionString);
        var directoryPath = Path.GetDirectoryName(dbPath);
        // SQLite creates a missing database file on open but not missing folders, so the folders
        // are created first.
        if (!string.IsNullOrWhiteSpace(directoryPath) && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        // journal_mode=WAL persists in the database file, while synchronous, busy_timeout and
        // foreign_keys apply only to this connection and end when it is disposed, so contexts
        // opened later do not inherit them from here.
        if (_options.UseWalMode)
        {
            await ExecuteNonQueryAsync(connection, "PRAGMA journal_mode=WAL;", cancellationToken);
            await ExecuteNonQueryAsync(connection, "PRAGMA synchronous=NORMAL;", cancellationToken);
        }

        // Negative configured timeouts are raised to 0; for example, -1 becomes busy_timeout=0,
        // which means no waiting on locks.
        await ExecuteNonQueryAsync(connection, $"PRAGMA busy_timeout={Math.Max(_options.BusyTimeoutMs, 0)};", cancellationToken);
        await ExecuteNonQueryAsync(connection, "PRAGMA foreign_keys=ON;", cancellationToken);

        // Time columns are TEXT, and IsResultMessage defaults to 0 when an insert omits it.
        await ExecuteNonQueryAsync(connection, """
            CREATE TABLE IF NOT EXISTS SessionMessages (
                Id TEXT PRIMARY KEY,
                SessionId TEXT NOT NULL,
                Type INTEGER NOT NULL,
                Mode INTEGER NOT NULL,
                IsResultMessage INTEGER NOT NULL DEFAULT 0,
                Timestamp TEXT NOT NULL,
                Model TEXT NULL,
                Provider TEXT NULL,
                Raw TEXT NULL,
                StructuredMetadataJson TEXT NULL,
                CreationTime TEXT NOT NULL,
                LastModificationTime TEXT NULL
            );
        """, cancellationToken);

        // Blocks are keyed by (MessageId, Id), so the same block Id may repeat across messages.
        // Deleting a message removes its blocks only on connections where foreign_keys is on.
        await ExecuteNonQueryAsync(connection, """
            CREATE TABLE IF NOT EXISTS MessageContentBlocks (
                Id TEXT NOT NULL,
                MessageId TEXT NOT NULL,
                Type INTEGER NOT NULL,
                BlockOrder INTEGER NOT NULL,
                MetadataJson TEXT NULL,
                PayloadJson TEXT NOT NULL,
                PRIMARY KEY (MessageId, Id),
                FOREIGN KEY (MessageId) REFERENCES SessionMessages(Id) ON DELETE CASCADE
            );
        """, cancellationToken);

        // AUTOINCREMENT keeps SequenceId strictly increasing and never reuses ids of deleted rows;
        // ShardCompacted defaults to 0.
        await ExecuteNonQueryAsync(connection, """
            CREATE TABLE IF NOT EXISTS SessionMessageEvents (
                SequenceId INTEGER PRIMARY KEY AUTOINCREMENT,
                EventId TEXT NOT NULL UNIQUE,
                SessionId TEXT NOT NULL,
                MessageId TEXT NOT NULL,
                EventType INTEGER NOT NULL,
                PayloadZstd BLOB NOT NULL,
                Timestamp TEXT NOT NULL,
                ShardCompacted INTEGER NOT NULL DEFAULT 0
            );
        """, cancellationToken);

        // One snapshot per session: a second row with the same SessionId conflicts with the key.
        await ExecuteNonQueryAsync(connection, """
            CREATE TABLE IF NOT EXISTS SessionMessageSnapshots (
                SessionId TEXT NOT NULL PRIMARY KEY,
                SnapshotZstd BLOB NOT NULL,
                SequenceId INTEGER NOT NULL,
                CreatedAt TEXT NOT NULL
            );
        """, cancellationToken);

        // These composite indexes lead with SessionId to serve per-session lookups filtered or
        // ordered by Timestamp or Type.
        await ExecuteNonQueryAsync(connection, """
            CREATE INDEX IF NOT EXISTS IX_SessionMessages_SessionId_Timestamp
            ON SessionMessages(SessionId, Timestamp);
        """, cancellationToken);

        await ExecuteNonQueryAsync(connection, """
            CREATE INDEX IF NOT EXISTS IX_SessionMessages_SessionId_Type
            ON SessionMessages(SessionId, Type);
        """, cancellationToken);

        await ExecuteNonQueryAsync(connection, """
            CREATE INDEX IF NOT EXISTS IX_MessageContentBlocks_MessageId_BlockOrder
            ON MessageContentBlocks(MessageId, BlockOrder);
        """, cancellationToken);

        await ExecuteNonQueryAsync(connection, """
            CREATE INDEX IF NOT EXISTS IX_MessageContentBlocks_Type
            ON MessageContentBlocks(Type);
        """, cancellationToken);

        // MessageId also gets its own index, since this composite index leads with SessionId.
        await ExecuteNonQueryAsync(connection, """
            CREATE INDEX IF NOT EXISTS IX_SessionMessageEvents_SessionId_MessageId
            ON SessionMessageEvents(SessionId, MessageId);
        """, cancellationToken);

        await ExecuteNonQueryAsync(connection, """
            CREATE INDEX IF NOT EXISTS IX_SessionMessageEvents_SessionId_Timestamp
            ON SessionMessageEvents(SessionId, Timestamp);
        """, cancellationToken);

        await ExecuteNonQueryAsync(connection, """
            CREATE INDEX IF NOT EXISTS IX_SessionMessageEvents_MessageId
            ON SessionMessageEvents(MessageId);
        """, cancellationToken);

        _logger.LogInformation("Initialized message shard database at {Path}", dbPath);
    }

    /// <summary>
    /// Removes every Data Source= occurrence regardless of case, then trims whitespace and trailing
    /// semicolons. Data Source=D/x.db; yields D/x.db, but any further keywords would remain in the
    /// path.
    /// </summary>
    private static string ExtractFilePath(string connectionString)
    {
        return connectionString
            .Replace("Data Source=", string.Empty, StringComparison.OrdinalIgnoreCase)
            .Trim()
            .TrimEnd(';');
    }

    /// <summary>
    /// Each command is disposed after it runs; statements execute one at a time, outside any
    /// transaction.
    /// </summary>
    private static async Task ExecuteNonQueryAsync(SqliteConnection connection, string sql, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
