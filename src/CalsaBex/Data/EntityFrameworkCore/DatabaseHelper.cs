/*
 * Identifies the database provider from the runtime type name of a DbContext's connection and
 * accepts only SQLite. It also offers a helper that creates the schema directly, without applying
 * migrations.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CalsaBex.Data.Relational;

namespace CalsaBex.Data.EntityFrameworkCore;

public static class DatabaseHelper
{
    /// <summary>
    /// Any connection type whose name lacks "Sqlite", in any casing, throws NotSupportedException,
    /// so callers never receive another provider value.
    /// </summary>
    public static DatabaseProvider GetDatabaseProvider(this DbContext context)
    {
        DbConnection connection = context.Database.GetDbConnection();
        if (connection.GetType().Name.Contains("Sqlite", StringComparison.OrdinalIgnoreCase))return DatabaseProvider.Sqlite;
        throw new NotSupportedException($"Unsupported database provider '{connection.GetType().Name}'. The runtime only supports SQLite.");
    }

    /// <summary>
    /// Returns true or throws; it never returns false.
    /// </summary>
    public static bool IsSqlite(this DbContext context) => GetDatabaseProvider(context) == DatabaseProvider.Sqlite;

    public static async Task EnsureDatabaseForProviderAsync(this CalsaBexDbContext context)
    {
        await context.Database.EnsureCreatedAsync();
    }
}
