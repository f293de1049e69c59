/*
 * Maps EF Core's provider name to the internal provider kind, and that kind to a LinqToDB data
 * provider. SQLite is the only provider accepted.
 */
using LinqToDB.DataProvider;
using LinqToDB.DataProvider.SQLite;
using CalsaBex.Data.Relational;
using System;

namespace CalsaBex.Data.LinqToDb;

public static class LinqToDbRelationalRuntimeProviderResolver
{
    public static DatabaseProvider ResolveDatabaseProvider(string? providerName)
    {
        if (string.IsNullOrWhiteSpace(providerName))
        {
            throw new InvalidOperationException("The runtime database provider is not configured.");
        }

        // A case-insensitive substring match, so a name such as
        // Microsoft.EntityFrameworkCore.Sqlite qualifies. Null or blank names have already failed
        // above with InvalidOperationException.
        if (providerName.Contains("Sqlite", StringComparison.OrdinalIgnoreCase))
        {
            return DatabaseProvider.Sqlite;
        }

        throw new NotSupportedException($"Unsupported database provider '{providerName}'. The runtime only supports SQLite.");
    }

    public static IDataProvider ResolveDataProvider(DatabaseProvider provider) => provider switch
    {
        DatabaseProvider.Sqlite => SQLiteTools.GetDataProvider(),
        _ => throw new NotSupportedException($"Unsupported database provider '{provider}'.")
    };
}
