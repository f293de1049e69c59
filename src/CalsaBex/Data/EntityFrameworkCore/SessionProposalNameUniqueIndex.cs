/*
 * Rebuilds the proposal-name unique index with NOCASE on an existing SQLite database. It does
 * nothing when the Sessions table is absent or when the stored SQL of the index already contains
 * COLLATE NOCASE. EnsureAsync checks sqlite_master for the table, reads the index definition, and
 * otherwise drops and recreates the index in one command. The connection it is given must already
 * be open.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Data.EntityFrameworkCore;

/// <summary>
/// Keeps the unique index on a session's project and proposal name case-insensitive, as its name
/// says: the model cannot give one index column a collation, so the index is rebuilt with NOCASE.
/// </summary>
internal static class SessionProposalNameUniqueIndex
{
    public const string IndexName = "IX_Sessions_ProjectId_ProposalName_NoCase";

    public static async Task EnsureAsync(SqliteConnection connection, ILogger logger)
    {
        if (!await SchemaObjectExistsAsync(connection, "table", "Sessions"))
        {
            return;
        }

        var definition = await GetIndexDefinitionAsync(connection);
        // A missing index yields null and falls through, so the index is created as well as
        // rebuilt.
        if (definition != null && definition.Contains("COLLATE NOCASE", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        logger.LogInformation("Rebuilding SQLite index {IndexName} with case-insensitive proposal names.", IndexName);
        await using var command = connection.CreateCommand();
        // Existing rows whose project and proposal name clash when case is ignored, such as
        // 'Alpha' and 'alpha', make the CREATE fail.
        command.CommandText =
            $"DROP INDEX IF EXISTS \"{IndexName}\";\n" +
            $"CREATE UNIQUE INDEX \"{IndexName}\" ON \"Sessions\" (\"ProjectId\", \"ProposalName\" COLLATE NOCASE) WHERE \"ProposalName\" IS NOT NULL;";
        await command.ExecuteNonQueryAsync();
    }

    private static async Task<bool> SchemaObjectExistsAsync(SqliteConnection connection, string type, string name)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = $type AND name = $name;";
        command.Parameters.AddWithValue("$type", type);
        command.Parameters.AddWithValue("$name", name);
        return Convert.ToInt64(await command.ExecuteScalarAsync()) > 0;
    }

    private static async Task<string?> GetIndexDefinitionAsync(SqliteConnection connection)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'index' AND name = $name;";
        command.Parameters.AddWithValue("$name", IndexName);
        return await command.ExecuteScalarAsync() as string;
    }
}
