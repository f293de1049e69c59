/*
 * Pairs an open LinqToDB connection with the resolved provider kind, so callers can build typed
 * table queries and choose provider-specific parameter forms.
 */
using LinqToDB;
using LinqToDB.Data;
using CalsaBex.Data.Relational;


namespace CalsaBex.Data.LinqToDb;

public sealed class LinqToDbRelationalRuntimeContext(DataConnection connection, DatabaseProvider provider)
{
    public DataConnection Connection { get; } = connection;
    public DatabaseProvider Provider { get; } = provider;
    public ITable<TRecord> Table<TRecord>()
        where TRecord : class => Connection.GetTable<TRecord>();
}
