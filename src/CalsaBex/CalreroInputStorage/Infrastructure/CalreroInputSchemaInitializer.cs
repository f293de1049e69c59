/*
 * Creates the database file's folder and, in a repeatable way, the CalreroInputMessages table and
 * its CreatedAtUtc index. The connection factory calls it before its first connection.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace CalsaBex.CalreroInputStorage.Infrastructure;

public class CalreroInputSchemaInitializer
{
    private readonly ILogger<CalreroInputSchemaInitializer> _logger;

    public CalreroInputSchemaInitializer(ILogger<CalreroInputSchemaInitializer> logger)
    {
        _logger = logger;
    }

    public async Task InitializeAsync(string connectionString, CancellationToken cancellationToken = default)
    {
        // The file path is taken from the connection string's data source, and its folder is
        // created if missing; a relative path resolves against the working directory.
        var dbPath = new SqliteConnectionStringBuilder(connectionString).DataSource;
        var directory = Path.GetDirectoryName(dbPath);
        if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        // IF NOT EXISTS makes a repeated run harmless; Id and both times are kept as TEXT columns.
        const string createTable = @"
            CREATE TABLE IF NOT EXISTS CalreroInputMessages (
                Id TEXT NOT NULL PRIMARY KEY,
                Content TEXT NOT NULL,
                SourceContext TEXT NULL,
                ClientTimestampUtc TEXT NULL,
                CreatedAtUtc TEXT NOT NULL
            );
        ";

        const string createdIndex = @"
            CREATE INDEX IF NOT EXISTS IX_CalreroInputMessages_CreatedAtUtc
            ON CalreroInputMessages(CreatedAtUtc);
        ";

        // The table is created first because the index refers to it.
        await using (var command = connection.CreateCommand())
        {
            command.CommandText = createTable;
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        await using (var command = connection.CreateCommand())
        {
            command.CommandText = createdIndex;
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        _logger.LogInformation("Initialized input message database at {Path}", dbPath);
    }
}
