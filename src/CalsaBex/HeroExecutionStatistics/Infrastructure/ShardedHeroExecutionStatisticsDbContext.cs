/*
 * Wraps an already created SQLite connection in a LinqToDB data connection that uses LinqToDB's
 * SQLite provider.
 */
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Microsoft.Data.Sqlite;

namespace CalsaBex.HeroExecutionStatistics.Infrastructure;

internal sealed class ShardedHeroExecutionStatisticsDbContext : DataConnection
{
    /// <summary>
    /// Ownership of the connection passes to this context: disposing the context also disposes the
    /// connection, so callers must not keep using it.
    /// </summary>
    public ShardedHeroExecutionStatisticsDbContext(SqliteConnection connection)
        : base(new DataOptions().UseConnection(SQLiteTools.GetDataProvider(), connection, disposeConnection: true))
    {
    }
}
