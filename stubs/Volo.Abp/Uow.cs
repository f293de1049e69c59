// Stand-in for the Volo.Abp.Uow package, which the registry does not serve: a unit of work that
// holds the DbContexts opened inside it, saves them on completion and drops them on rollback.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Uow
{
    /// <summary>
    /// IsTransactional and Timeout are only stored. No database transaction is begun or
    /// time-limited, unlike ABP, which opens transactions for a transactional unit of work.
    /// </summary>
    public class AbpUnitOfWorkOptions
    {
        public bool IsTransactional { get; set; }

        public TimeSpan? Timeout { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public class UnitOfWorkAttribute : Attribute
    {
        public UnitOfWorkAttribute()
        {
        }

        public UnitOfWorkAttribute(bool isTransactional)
        {
            IsTransactional = isTransactional;
        }

        public bool? IsTransactional { get; set; }

        public bool IsDisabled { get; set; }
    }

    public interface IUnitOfWork : IDisposable
    {
        Guid Id { get; }

        AbpUnitOfWorkOptions Options { get; }

        Task SaveChangesAsync(CancellationToken cancellationToken = default);

        Task CompleteAsync(CancellationToken cancellationToken = default);

        Task RollbackAsync(CancellationToken cancellationToken = default);

        DbContext GetOrAddDbContext(Type dbContextType, Func<DbContext> factory);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork? Current { get; }

        IUnitOfWork Begin(AbpUnitOfWorkOptions? options = null, bool requiresNew = false);
    }

    public class UnitOfWorkManager : IUnitOfWorkManager, ISingletonDependency
    {
        private readonly AsyncLocal<UnitOfWork?> _current = new();

        public IUnitOfWork? Current => _current.Value;

        public IUnitOfWork Begin(AbpUnitOfWorkOptions? options = null, bool requiresNew = false)
        {
            var outer = _current.Value;
            if (outer != null && !requiresNew)
            {
                return new ChildUnitOfWork(outer);
            }

            var unitOfWork = new UnitOfWork(options ?? new AbpUnitOfWorkOptions(), outer, this);
            _current.Value = unitOfWork;
            return unitOfWork;
        }

        internal void Restore(UnitOfWork ended)
        {
            if (_current.Value == ended)
            {
                _current.Value = ended.Outer;
            }
        }
    }

    public class UnitOfWork(AbpUnitOfWorkOptions options, UnitOfWork? outer, UnitOfWorkManager manager) : IUnitOfWork
    {
        private readonly Dictionary<Type, DbContext> _dbContexts = new();
        private bool _completed;
        private bool _disposed;

        public Guid Id { get; } = Guid.NewGuid();

        public AbpUnitOfWorkOptions Options { get; } = options;

        internal UnitOfWork? Outer { get; } = outer;

        public DbContext GetOrAddDbContext(Type dbContextType, Func<DbContext> factory)
        {
            lock (_dbContexts)
            {
                if (!_dbContexts.TryGetValue(dbContextType, out var dbContext))
                {
                    dbContext = factory();
                    _dbContexts[dbContextType] = dbContext;
                }

                return dbContext;
            }
        }

        public async Task SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            foreach (var dbContext in _dbContexts.Values.ToList())
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Only saves each DbContext. Unlike ABP, no transaction is committed and no completion
        /// handlers or events run.
        /// </summary>
        public async Task CompleteAsync(CancellationToken cancellationToken = default)
        {
            if (_completed)
            {
                throw new AbpException("Complete is called before!");
            }

            await SaveChangesAsync(cancellationToken);
            _completed = true;
        }

        /// <summary>
        /// Only clears tracked, unsaved changes. Whatever SaveChangesAsync already wrote stays in
        /// the database, because no transaction exists to roll back as in ABP.
        /// </summary>
        public Task RollbackAsync(CancellationToken cancellationToken = default)
        {
            foreach (var dbContext in _dbContexts.Values)
            {
                dbContext.ChangeTracker.Clear();
            }

            _completed = true;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            foreach (var dbContext in _dbContexts.Values)
            {
                dbContext.Dispose();
            }

            _dbContexts.Clear();
            manager.Restore(this);
        }
    }

    /// <summary>A unit of work begun inside another: the outer one saves and disposes.</summary>
    internal sealed class ChildUnitOfWork(IUnitOfWork parent) : IUnitOfWork
    {
        public Guid Id => parent.Id;

        public AbpUnitOfWorkOptions Options => parent.Options;

        public Task SaveChangesAsync(CancellationToken cancellationToken = default) => parent.SaveChangesAsync(cancellationToken);

        public Task CompleteAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task RollbackAsync(CancellationToken cancellationToken = default) => parent.RollbackAsync(cancellationToken);

        public DbContext GetOrAddDbContext(Type dbContextType, Func<DbContext> factory) => parent.GetOrAddDbContext(dbContextType, factory);

        public void Dispose()
        {
        }
    }
}
