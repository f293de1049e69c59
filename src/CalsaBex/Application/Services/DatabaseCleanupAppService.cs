/*
 * Reports on and purges the SQLite database file tallatia.db, located through the save layout that
 * SaveLayoutResolver returns on each call. GetDatabaseInfoAsync reads the file size and counts
 * Sessions rows with Status 2 over a read-only connection. CleanArchivedSessionsAsync deletes
 * those sessions, with their messages and content blocks, in one transaction, then runs VACUUM on
 * a fresh connection. Each helper opens its own connection and first checks that the file and the
 * Sessions table exist, so a missing database or table yields zero rather than an error.
 */
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public class DatabaseCleanupAppService(IConfiguration configuration, ILogger<DatabaseCleanupAppService> logger)
    : IDatabaseCleanupAppService
{
    private readonly IConfiguration _configuration = configuration;
    private readonly ILogger<DatabaseCleanupAppService> _logger = logger;

    /// <summary>
    /// Get database metadata including type, size, and archived session count
    /// </summary>
    public async Task<DatabaseInfoDto> GetDatabaseInfoAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Getting database information");

        // Both public methods resolve the same relative database name through this layout, so they
        // always look at the same file.
        SaveLayout layout = SaveLayoutResolver.EnsureInitialized(_configuration);
        var databasePath = layout.ResolveConfigPath("tallatia.db");
        var databaseType = "SQLite";

        // A missing file reports 0 bytes, because FileInfo.Length would throw
        // FileNotFoundException.
        var sizeBytes = System.IO.File.Exists(databasePath)
            ? new FileInfo(databasePath).Length
            : 0;

        var formattedSize = FormatBytes(sizeBytes);
        // Returns 0 when the file or the Sessions table is absent, so the DTO can still be built
        // for a database that does not exist yet.
        var archivedSessionCount = await GetArchivedSessionCountAsync(databasePath, cancellationToken);

        _logger.LogInformation(
            "Database info: Type={DatabaseType}, Size={Size}, ArchivedSessions={ArchivedCount}",
            databaseType,
            formattedSize,
            archivedSessionCount);

        return new DatabaseInfoDto
        {
            ActiveSaveId = layout.ActiveSaveId,
            SavesRootPath = layout.SavesRootPath,
            SystemDataRootPath = layout.SystemDataRootPath,
            DatabasePath = databasePath,
            ActiveSaveConfigRootPath = layout.ActiveSaveConfigRootPath,
            DatabaseType = databaseType,
            SizeBytes = sizeBytes,
            FormattedSize = formattedSize,
            ArchivedSessionCount = archivedSessionCount
        };
    }

    /// <summary>
    /// Execute cleanup of archived sessions and run database maintenance
    /// </summary>
    public async Task<CleanArchivedResultDto> CleanArchivedSessionsAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Starting cleanup of archived sessions");

        // Any failure in the deletes, including cancellation, is logged and rethrown here, so a
        // returned result always has Success set to true.
        try
        {
            SaveLayout layout = SaveLayoutResolver.EnsureInitialized(_configuration);
            var databasePath = layout.ResolveConfigPath("tallatia.db");
            var deletedCount = await DeleteArchivedSessionsAsync(databasePath, cancellationToken);

            _logger.LogInformation("Successfully deleted {Count} archived sessions", deletedCount);

            // Execute VACUUM to reclaim space
            if (deletedCount > 0)
            {
                _logger.LogInformation("Running database VACUUM to reclaim space");
                try
                {
                    // This runs only after DeleteArchivedSessionsAsync has returned, so its
                    // transaction is committed and its connection disposed; SQLite refuses VACUUM
                    // inside an open transaction.
                    await VacuumDatabaseAsync(databasePath, cancellationToken);
                }
                catch (Exception vacuumEx)
                {
                    _logger.LogWarning(vacuumEx, "Database VACUUM failed, but cleanup completed successfully");
                    // Log the error but don't fail the cleanup operation
                    // VACUUM is an optimization, not a requirement
                }
            }

            return new CleanArchivedResultDto
            {
                Success = true,
                DeletedSessionCount = deletedCount
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error cleaning archived sessions");
            throw;
        }
    }

    /// <summary>
    /// Mode=ReadOnly makes opening a missing file fail instead of creating it, although the
    /// File.Exists check already returns 0 before that.
    /// </summary>
    private static async Task<int> GetArchivedSessionCountAsync(string databasePath, CancellationToken cancellationToken)
    {
        if (!System.IO.File.Exists(databasePath))
        {
            return 0;
        }

        await using var connection = new SqliteConnection($"Data Source={databasePath};Mode=ReadOnly");
        await connection.OpenAsync(cancellationToken);

        if (!await TableExistsAsync(connection, "Sessions", cancellationToken))
        {
            return 0;
        }

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM Sessions WHERE Status = $status";
        command.Parameters.AddWithValue("$status", 2);

        var result = await command.ExecuteScalarAsync(cancellationToken);
        // SQLite returns COUNT(*) as a 64-bit integer, and Convert narrows it to int.
        return Convert.ToInt32(result);
    }

    /// <summary>
    /// Returns the number of Sessions rows removed, or 0 if the file, the table or every Status 2
    /// row is missing. The existence check matters because the default connection mode would create
    /// an empty file.
    /// </summary>
    private static async Task<int> DeleteArchivedSessionsAsync(string databasePath, CancellationToken cancellationToken)
    {
        if (!System.IO.File.Exists(databasePath))
        {
            return 0;
        }

        await using var connection = new SqliteConnection($"Data Source={databasePath}");
        await connection.OpenAsync(cancellationToken);

        if (!await TableExistsAsync(connection, "Sessions", cancellationToken))
        {
            return 0;
        }

        // The ids are collected and the reader disposed before the transaction begins, because the
        // same list drives all three deletes and becomes the returned count.
        var sessionIds = new List<string>();
        await using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT Id FROM Sessions WHERE Status = $status";
            command.Parameters.AddWithValue("$status", 2);

            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                sessionIds.Add(reader.GetString(0));
            }
        }

        // With nothing to delete, no transaction is started.
        if (sessionIds.Count == 0)
        {
            return 0;
        }

        // One transaction covers all deletes, so a failure or cancellation leaves no table
        // half purged.
        await using var transaction = await connection.BeginTransactionAsync(cancellationToken);

        // Order matters here. Content blocks are found through a subquery on SessionMessages, so
        // they must go before the messages they reference, and messages go before their sessions.
        // Without a SessionMessages table, both of these steps are skipped.
        if (await TableExistsAsync(connection, "SessionMessages", cancellationToken))
        {
            await DeleteDependentRowsAsync(
                connection,
                transaction,
                "MessageContentBlocks",
                "MessageId",
                "SELECT Id FROM SessionMessages WHERE SessionId IN ({0})",
                sessionIds,
                cancellationToken);
            await DeleteRowsAsync(
                connection,
                transaction,
                "SessionMessages",
                "SessionId",
                sessionIds,
                cancellationToken);
        }

        await DeleteRowsAsync(
            connection,
            transaction,
            "Sessions",
            "Id",
            sessionIds,
            cancellationToken);

        // The result is the number of ids selected earlier, not the row count reported by the
        // DELETE.
        await transaction.CommitAsync(cancellationToken);
        return sessionIds.Count;
    }

    /// <summary>
    /// Rewrites the file to give back pages freed by the deletes. It takes its own connection
    /// because the delete connection is already closed.
    /// </summary>
    private static async Task VacuumDatabaseAsync(string databasePath, CancellationToken cancellationToken)
    {
        if (!System.IO.File.Exists(databasePath))
        {
            return;
        }

        await using var connection = new SqliteConnection($"Data Source={databasePath}");
        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        command.CommandText = "VACUUM;";
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Deletes rows of targetTable whose targetColumn appears in a subquery, where {0} in the
    /// template becomes the id placeholders. With two ids, the call above runs DELETE FROM
    /// MessageContentBlocks WHERE MessageId IN (SELECT Id FROM SessionMessages WHERE SessionId IN
    /// ($id0, $id1)). It does nothing when the id list is empty or the table is missing.
    /// </summary>
    private static async Task DeleteDependentRowsAsync(
        SqliteConnection connection,
        System.Data.Common.DbTransaction transaction,
        string targetTable,
        string targetColumn,
        string sourceSelectSqlTemplate,
        IReadOnlyList<string> sourceIds,
        CancellationToken cancellationToken)
    {
        if (sourceIds.Count == 0 || !await TableExistsAsync(connection, targetTable, cancellationToken))
        {
            return;
        }

        var parameterList = BuildParameters(sourceIds);
        var sourceSql = string.Format(sourceSelectSqlTemplate, string.Join(", ", parameterList.Select(parameter => parameter.name)));

        await using var command = connection.CreateCommand();
        // The command joins the caller's transaction so that this delete commits or rolls back
        // with the others; the cast expects a SqliteTransaction.
        command.Transaction = (SqliteTransaction)transaction;
        command.CommandText = $"DELETE FROM {targetTable} WHERE {targetColumn} IN ({sourceSql})";

        foreach (var parameter in parameterList)
        {
            command.Parameters.AddWithValue(parameter.name, parameter.value);
        }

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Deletes rows whose columnName equals any of the ids, binding one parameter per id. Table and
    /// column names go into the SQL text as given, while ids travel only as parameters.
    /// </summary>
    private static async Task DeleteRowsAsync(
        SqliteConnection connection,
        System.Data.Common.DbTransaction transaction,
        string tableName,
        string columnName,
        IReadOnlyList<string> ids,
        CancellationToken cancellationToken)
    {
        if (ids.Count == 0 || !await TableExistsAsync(connection, tableName, cancellationToken))
        {
            return;
        }

        var parameterList = BuildParameters(ids);

        await using var command = connection.CreateCommand();
        command.Transaction = (SqliteTransaction)transaction;
        command.CommandText = $"DELETE FROM {tableName} WHERE {columnName} IN ({string.Join(", ", parameterList.Select(parameter => parameter.name))})";

        foreach (var parameter in parameterList)
        {
            command.Parameters.AddWithValue(parameter.name, parameter.value);
        }

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Looks the name up in sqlite_master. ExecuteScalar yields null when no row matches, which
    /// maps to false.
    /// </summary>
    private static async Task<bool> TableExistsAsync(SqliteConnection connection, string tableName, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = $name LIMIT 1";
        command.Parameters.AddWithValue("$name", tableName);

        var result = await command.ExecuteScalarAsync(cancellationToken);
        return result is not null;
    }

    /// <summary>
    /// Numbers the placeholders by position, so ["a", "b"] becomes ($id0, "a") and ($id1, "b").
    /// Callers use these names both in the SQL text and when binding, which keeps the two aligned.
    /// </summary>
    private static IReadOnlyList<(string name, string value)> BuildParameters(IReadOnlyList<string> values)
    {
        return values.Select((value, index) => ($"$id{index}", value)).ToList();
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the unit reaches TB, then prints at most
    /// two decimals. For example, 1536 gives 1.5 KB, 0 gives 0 B, and anything of 1024 TB or more
    /// stays in TB.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        double len = bytes;
        int order = 0;
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }

        return $"{len:0.##} {sizes[order]}";
    }
}
