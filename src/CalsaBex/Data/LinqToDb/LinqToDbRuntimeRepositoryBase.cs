/*
 * Base class for EF Core repositories whose custom queries run through LinqToDB. It keeps the
 * standard EF repository behavior and adds a helper that opens a runtime context on the current EF
 * connection for the length of one async action.
 */
using LinqToDB;
using LinqToDB.Async;
using CalsaBex.DomainServices;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.Data.Relational;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace CalsaBex.Data.LinqToDb;

public abstract class LinqToDbRuntimeRepositoryBase<TEntity, TKey>(
    IDbContextProvider<CalsaBexDbContext> dbContextProvider,
    LinqToDbRelationalRuntimeContextFactory runtimeContextFactory) :
    EfCoreRepository<CalsaBexDbContext, TEntity, TKey>(dbContextProvider)
    where TEntity : class, IEntity<TKey>
{
    protected LinqToDbRelationalRuntimeContextFactory RuntimeContextFactory { get; } = runtimeContextFactory;

    /// <summary>
    /// Each call gets a fresh connection wrapper that is disposed once the action's task completes,
    /// so the context must not be kept beyond the lambda.
    /// </summary>
    protected Task<TResult> WithRuntimeContextAsync<TResult>(
        Func<LinqToDbRelationalRuntimeContext, Task<TResult>> action,
        CancellationToken cancellationToken = default)
    {
        return RuntimeContextFactory.UseAsync(action, cancellationToken);
    }
}
