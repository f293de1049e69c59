/*
 * Runs a caller's LinqToDB work on the same connection or transaction that the current EF Core
 * context uses, then disposes the LinqToDB wrapper. UseAsync resolves the provider from EF's
 * provider name and builds a DataConnection over EF's connection. It passes that connection to the
 * action inside a runtime context.
 */
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider;
using LinqToDB.DataProvider.SQLite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.Data.Relational;
using System;
using System.Data.Common;
using Volo.Abp.EntityFrameworkCore;


namespace CalsaBex.Data.LinqToDb;

public sealed class LinqToDbRelationalRuntimeContextFactory(IDbContextProvider<CalsaBexDbContext> dbContextProvider)
{
    public async Task<TResult> UseAsync<TResult>(
        Func<LinqToDbRelationalRuntimeContext, Task<TResult>> action,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);

        var dbContext = await dbContextProvider.GetDbContextAsync();
        var provider = LinqToDbRelationalRuntimeProviderResolver.ResolveDatabaseProvider(dbContext.Database.ProviderName);
        var connection = await CreateConnectionAsync(dbContext, provider, cancellationToken);
        try
        {
            return await action(new LinqToDbRelationalRuntimeContext(connection, provider));
        }
        finally
        {
            // Disposal runs even when the action throws. On the non-transaction path EF's own
            // connection survives, because it was handed over with disposeConnection false.
            await connection.DisposeAsync();
        }
    }

    private static async Task<DataConnection> CreateConnectionAsync(
        CalsaBexDbContext dbContext,
        CalsaBex.Data.Relational.DatabaseProvider provider,
        CancellationToken cancellationToken)
    {
        var dataProvider = LinqToDbRelationalRuntimeProviderResolver.ResolveDataProvider(provider);
        var connection = new DataConnection(await BuildOptionsAsync(dbContext, dataProvider, cancellationToken));
        ((IDataContext)connection).CloseAfterUse = true;
        return connection;
    }

    private static async Task<DataOptions> BuildOptionsAsync(
        CalsaBexDbContext dbContext,
        IDataProvider dataProvider,
        CancellationToken cancellationToken)
    {
        // When EF has an active transaction, commands are bound to it, so LinqToDB writes commit
        // or roll back together with EF's work.
        var dbTransaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();
        if (dbTransaction is not null)
        {
            return new DataOptions()
                .UseTransaction(dataProvider, dbTransaction)
                .UseCommandTimeout(60);
        }

        // The connection is opened through EF so that EF tracks it as open. This is the only place
        // the cancellation token is used.
        await dbContext.Database.OpenConnectionAsync(cancellationToken);
        DbConnection dbConnection = dbContext.Database.GetDbConnection();
        return new DataOptions()
            .UseConnection(dataProvider, dbConnection, disposeConnection: false)
            .UseCommandTimeout(60);
    }
}
