using LinqToDB.Async;
using LinqToDB.Data;
using CalsaBex.DomainServices;
using CalsaBex.Data.Relational;
using CalsaBex.Data.LinqToDb;
using CalsaBex.Models;

namespace CalsaBex.Data.LinqToDb;

public sealed class EfCoreDatabaseStatisticsService : IDatabaseStatisticsService
{
    private readonly LinqToDbRelationalRuntimeContextFactory _runtimeContextFactory;

    public EfCoreDatabaseStatisticsService(
        LinqToDbRelationalRuntimeContextFactory runtimeContextFactory)
    {
        _runtimeContextFactory = runtimeContextFactory;
    }

    public async Task<long> GetDatabaseSizeAsync(
        CancellationToken cancellationToken = default)
    {
        return await _runtimeContextFactory.UseAsync(async context =>
        {
            if (context.Provider != DatabaseProvider.Sqlite)
            {
                throw new NotSupportedException("Unsupported database provider");
            }

            return await GetSqliteDatabaseSizeAsync(context, cancellationToken);
        }, cancellationToken);
    }

    public async Task<int> GetArchivedSessionCountAsync(
        CancellationToken cancellationToken = default)
    {
        // Status is stored as an int, so the archived enum value is cast to match.
        return await _runtimeContextFactory.UseAsync(context =>
            context.Table<SessionRow>()
                .Where(session => session.Status == (int)SessionStatus.Archived)
                .CountAsync(cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Blocks synchronously on UseAsync to return the provider enum's name, such as "Sqlite".
    /// </summary>
    public string GetDatabaseProvider()
    {
        return _runtimeContextFactory.UseAsync(context =>
            Task.FromResult(context.Provider.ToString()), default).GetAwaiter().GetResult();
    }

    private static async Task<long> GetSqliteDatabaseSizeAsync(
        LinqToDbRelationalRuntimeContext context,
        CancellationToken cancellationToken)
    {
        var pageCount = await context.Connection.ExecuteAsync<long>(
            "PRAGMA page_count",
            cancellationToken);
        var pageSize = await context.Connection.ExecuteAsync<long>(
            "PRAGMA page_size",
            cancellationToken);

        // Size in bytes is page count times page size; for example, 2,500 pages of 4,096 bytes
        // give 10,240,000 bytes. Using long keeps large files from overflowing.
        return pageCount * pageSize;
    }
}
