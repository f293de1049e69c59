/*
 * Wraps a caller-supplied SqliteConnection in a linq2db DataConnection for timeline shards, and
 * disposing the context also disposes that connection.
 */
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Microsoft.Data.Sqlite;

namespace CalsaBex.HistoricalTimeline.Infrastructure;

internal sealed class ShardedHistoricalTimelineDbContext : DataConnection
{
    public ShardedHistoricalTimelineDbContext(SqliteConnection connection)
        : base(new DataOptions().UseConnection(SQLiteTools.GetDataProvider(), connection, disposeConnection: true))
    {
    }
}
