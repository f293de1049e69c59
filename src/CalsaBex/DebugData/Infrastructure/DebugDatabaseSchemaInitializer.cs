using LinqToDB.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.DebugData.Options;

namespace CalsaBex.DebugData.Infrastructure;

/// <summary>
/// Handles initialization of the debug database schema.
/// </summary>
public class DebugDatabaseSchemaInitializer
{
    /// <summary>
    /// Read from options once in the constructor, and used both for the file-path lookup and for
    /// opening the context.
    /// </summary>
    private readonly string _connectionString;
    private readonly ILogger<DebugDatabaseSchemaInitializer> _logger;
    private readonly DebugDatabaseOptions _options;

    public DebugDatabaseSchemaInitializer(
        IOptions<DebugDatabaseOptions> options,
        ILogger<DebugDatabaseSchemaInitializer> logger)
    {
        _options = options.Value;
        _logger = logger;
        _connectionString = _options.ConnectionString;
    }

    /// <summary>
    /// Initializes the database schema.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Ensure directory exists
            var filePath = ExtractFilePath(_connectionString);
            // A bare file name such as "debug.db" gives an empty directory, so nothing is created
            // and the path resolves against the working directory.
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
                _logger.LogInformation("Created directory for debug database: {Directory}", directory);
            }

            // The folder has to exist before this point, because SQLite creates a missing database
            // file but not its missing parent folders.
            await using var db = new DebugDatabaseContext(_connectionString);

            // Configure SQLite for better performance
            await db.ExecuteAsync("PRAGMA journal_mode=WAL;");
            await db.ExecuteAsync("PRAGMA synchronous=NORMAL;");
            await db.ExecuteAsync("PRAGMA busy_timeout=5000;");
            await db.ExecuteAsync("PRAGMA foreign_keys=ON;");

            // Tables are created first because each index statement names a table that must
            // already exist.
            await CreateTablesAsync(db, cancellationToken);
            await CreateIndexesAsync(db, cancellationToken);

            // The size is logged only when the derived path names an existing file; otherwise the
            // message leaves out the size.
            var fileInfo = File.Exists(filePath) ? new FileInfo(filePath) : null;
            if (fileInfo != null)
            {
                _logger.LogInformation("Debug database initialized at {ConnectionString}, Size: {Size} bytes", _connectionString, fileInfo.Length);
            }
            else
            {
                _logger.LogInformation("Debug database initialized at {ConnectionString}", _connectionString);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to initialize debug database");
            // A plain throw keeps the original stack trace, so a failed start reaches the caller
            // after it has been logged.
            throw;
        }
    }

    /// <summary>
    /// Timestamps are stored as TEXT. ON DELETE CASCADE removes a message's ExceptionLogs rows only
    /// on connections that have foreign_keys turned on.
    /// </summary>
    private static async Task CreateTablesAsync(DebugDatabaseContext db, CancellationToken cancellationToken)
    {
        // Create DebugMessages table
        await db.ExecuteAsync(@"
            CREATE TABLE IF NOT EXISTS DebugMessages (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Platform TEXT NOT NULL,
                RawContent TEXT NOT NULL,
                SessionId TEXT,
                Timestamp TEXT NOT NULL,
                AttemptCount INTEGER NOT NULL DEFAULT 1,
                Context TEXT
            );
        ");

        // Create ExceptionLogs table
        await db.ExecuteAsync(@"
            CREATE TABLE IF NOT EXISTS ExceptionLogs (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                DebugMessageId INTEGER NOT NULL,
                ExceptionType TEXT NOT NULL,
                Message TEXT NOT NULL,
                StackTrace TEXT,
                InnerException TEXT,
                Timestamp TEXT NOT NULL,
                FOREIGN KEY (DebugMessageId) REFERENCES DebugMessages(Id) ON DELETE CASCADE
            );
        ");

        // Create PlatformContext table
        await db.ExecuteAsync(@"
            CREATE TABLE IF NOT EXISTS PlatformContext (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Platform TEXT NOT NULL,
                Version TEXT,
                Configuration TEXT,
                CreatedAt TEXT NOT NULL
            );
        ");
    }

    /// <summary>
    /// The composite Platform plus Timestamp DESC index suits filtering by platform with the newest
    /// rows first. The other indexes cover lookups on a single column.
    /// </summary>
    private static async Task CreateIndexesAsync(DebugDatabaseContext db, CancellationToken cancellationToken)
    {
        // DebugMessages indexes
        await db.ExecuteAsync(@"
            CREATE INDEX IF NOT EXISTS idx_DebugMessages_Platform
            ON DebugMessages(Platform);
        ");

        await db.ExecuteAsync(@"
            CREATE INDEX IF NOT EXISTS idx_DebugMessages_Timestamp
            ON DebugMessages(Timestamp DESC);
        ");

        await db.ExecuteAsync(@"
            CREATE INDEX IF NOT EXISTS idx_DebugMessages_SessionId
            ON DebugMessages(SessionId);
        ");

        await db.ExecuteAsync(@"
            CREATE INDEX IF NOT EXISTS idx_DebugMessages_Platform_Timestamp
            ON DebugMessages(Platform, Timestamp DESC);
        ");

        // ExceptionLogs indexes
        await db.ExecuteAsync(@"
            CREATE INDEX IF NOT EXISTS idx_ExceptionLogs_ExceptionType
            ON ExceptionLogs(ExceptionType);
        ");

        await db.ExecuteAsync(@"
            CREATE INDEX IF NOT EXISTS idx_ExceptionLogs_DebugMessageId
            ON ExceptionLogs(DebugMessageId);
        ");
    }

    /// <summary>
    /// Strips the literal text "Data Source=" and trims the rest; for example, "Data
    /// Source=data/debug.db" becomes "data/debug.db".
    /// </summary>
    private static string ExtractFilePath(string connectionString)
    {
        var dataSource = connectionString.Replace("Data Source=", string.Empty);
        return dataSource.Trim();
    }
}
