/*
 * Opens a linq2db SQLite DataConnection for hero history shards, built either from a connection
 * string or around an existing SqliteConnection.
 */
using LinqToDB;
using LinqToDB.DataProvider.SQLite;
using Microsoft.Data.Sqlite;
using LinqToDB.Data;

namespace CalsaBex.HeroHistoryStorage.Infrastructure;

class ShardedHeroHistoryDbContext : DataConnection
{
    public ShardedHeroHistoryDbContext(string connectionString)
        : base(new DataOptions()
            .UseConnectionString(SQLiteTools.GetDataProvider(), connectionString))
    {
    }

    /// <summary>
    /// Takes ownership, so disposing the context also disposes the passed connection and callers
    /// shouldn't dispose it themselves.
    /// </summary>
    public ShardedHeroHistoryDbContext(SqliteConnection connection)
        : base(new DataOptions()
            .UseConnection(SQLiteTools.GetDataProvider(), connection, disposeConnection: true))
    {
    }
}
