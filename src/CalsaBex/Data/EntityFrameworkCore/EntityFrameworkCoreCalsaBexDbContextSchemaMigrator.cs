using System;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Data.Relational;

namespace CalsaBex.Data.EntityFrameworkCore;

[AutoConstructor]
public partial class EntityFrameworkCoreCalsaBexDbContextSchemaMigrator
    : IEntityFrameworkCoreCalsaBexDbContextSchemaMigrator
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<EntityFrameworkCoreCalsaBexDbContextSchemaMigrator> _logger;

    public async Task MigrateAsync()
    {
        var dbContext = _serviceProvider.GetRequiredService<CalsaBexDbContext>();
        // Called before migrating, so an unsupported provider throws before any schema change.
        DatabaseProvider provider = dbContext.GetDatabaseProvider();

        _logger.LogInformation("Running EF Core migrations for {Provider}...", provider);
        var database = dbContext.Database;
        await database.MigrateAsync();
        if (database.IsSqlite())
        {
            // These run after MigrateAsync, so they inspect the schema that the migrations
            // produced.
            await EnsureSqliteHeroSoulPathColumnAsync(database);
await EnsureSqliteProposalNameUniqueIndexAsync(database);
            // WAL mode is stored in the database file. synchronous and busy_timeout apply to the
            // connection that runs them, and busy_timeout makes SQLite wait up to 5000 ms for a
            // lock instead of failing at once.
            await database.ExecuteSqlRawAsync("PRAGMA journal_mode=WAL;");
            await database.ExecuteSqlRawAsync("PRAGMA synchronous=NORMAL;");
            await database.ExecuteSqlRawAsync("PRAGMA busy_timeout=5000;");
        }
    }

    private async Task EnsureSqliteProposalNameUniqueIndexAsync(Microsoft.EntityFrameworkCore.Infrastructure.DatabaseFacade database)
    {
        var connection = database.GetDbConnection() as SqliteConnection;
        if (connection is null) return;

        // Records whether this method opened the connection, so the finally block closes only a
        // connection it opened.
        bool shouldCloseConnection = false;
        if (connection.State != System.Data.ConnectionState.Open)
        {
            await connection.OpenAsync();
            shouldCloseConnection = true;
        }

        try
        {
            await SessionProposalNameUniqueIndex.EnsureAsync(connection, _logger);
        }
        finally
        {
            if (shouldCloseConnection)
            {
                await connection.CloseAsync();
            }
        }
    }

    private async Task EnsureSqliteHeroSoulPathColumnAsync(Microsoft.EntityFrameworkCore.Infrastructure.DatabaseFacade database)
    {
        var connection = database.GetDbConnection() as SqliteConnection;
        if (connection is null)
        {
            return;
        }

        bool shouldCloseConnection = false;
        if (connection.State != System.Data.ConnectionState.Open)
        {
            await connection.OpenAsync();
            shouldCloseConnection = true;
        }

        try
        {
            // Checked on every run, so a database that already has SoulPath is never altered a
            // second time.
            bool hasSoulPath = await ColumnExistsAsync(connection, "Heroes", "SoulPath");
            if (!hasSoulPath)
            {
                _logger.LogWarning("SQLite Heroes table is missing SoulPath. Applying compatibility ALTER TABLE.");
                await using var alterCommand = connection.CreateCommand();
                // The column is added as nullable TEXT, so existing Heroes rows receive NULL.
                alterCommand.CommandText = "ALTER TABLE Heroes\nADD COLUMN SoulPath TEXT NULL;";
                await alterCommand.ExecuteNonQueryAsync();
            }
        }
        finally
        {
            if (shouldCloseConnection)
            {
                await connection.CloseAsync();
            }
        }
    }

    private static async Task<bool> ColumnExistsAsync(SqliteConnection connection, string tableName, string columnName)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = $"PRAGMA table_info({tableName});";
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var existingName = reader.GetString(1);
            // The comparison ignores case, so a column named soulpath counts as present.
            if (string.Equals(existingName, columnName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        // Also reached when the table does not exist, because table_info then returns no rows.
        return false;
    }
}
