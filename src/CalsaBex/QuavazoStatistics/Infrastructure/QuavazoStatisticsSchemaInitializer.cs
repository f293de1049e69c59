/*
 * Prepares the statistics database before use. It creates the folder of the file named in the
 * connection string, opens the file and creates the history table if it is absent. Running it on
 * every start therefore leaves existing rows untouched.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace CalsaBex.QuavazoStatistics.Infrastructure;

public class QuavazoStatisticsSchemaInitializer
{
    private readonly ILogger<QuavazoStatisticsSchemaInitializer> _logger;

    public QuavazoStatisticsSchemaInitializer(ILogger<QuavazoStatisticsSchemaInitializer> logger)
    {
        _logger = logger;
    }

    public async Task InitializeAsync(string connectionString, CancellationToken cancellationToken = default)
    {
        var dbPath = new SqliteConnectionStringBuilder(connectionString).DataSource;
        var directory = Path.GetDirectoryName(dbPath);
        // A bare file name such as "stats.db" has an empty directory and skips folder creation;
        // CreateDirectory also builds any missing parent folders.
        if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        // The columns mirror QuavazoPublicHistoryRow, and the minute bucket is the primary key
        // that the repository's insert-or-replace relies on.
        const string createTable = @"
            CREATE TABLE IF NOT EXISTS QuavazoPublicHistory (
                BucketMinuteUtc TEXT NOT NULL PRIMARY KEY,
                Balance INTEGER NOT NULL,
                TotalBalance INTEGER NOT NULL,
                AccumulatedTotalBalance INTEGER NOT NULL,
                UpdatedAtUtc TEXT NOT NULL,
                Source TEXT NOT NULL
            );
        ";

        await using var command = connection.CreateCommand();
        command.CommandText = createTable;
        await command.ExecuteNonQueryAsync(cancellationToken);

        _logger.LogInformation("Initialized QuavaZo statistics database at {Path}", dbPath);
    }
}
