/*
 * Opens a LinqToDB SQLite connection for the given connection string, letting the library
 * auto-detect which SQLite provider is installed.
 */
namespace CalsaBex.DebugData.Infrastructure;

using Entities;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;

internal class DebugDatabaseContext(string connectionString) :
    DataConnection(new DataOptions().UseConnectionString(SQLiteTools.GetDataProvider(SQLiteProvider.AutoDetect), connectionString))
{
}
