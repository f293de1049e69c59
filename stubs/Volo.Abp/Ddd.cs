// Stand-in for the Volo.Abp.Ddd.Domain, .Ddd.Application, .Users, .Validation, .Auditing,
// .Authorization and .Timing packages, which the registry does not serve: the members that the
// program calls.
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Users;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity
    {
        object?[] GetKeys();
    }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; }
    }

    [Serializable]
    public abstract class Entity : IEntity
    {
        public abstract object?[] GetKeys();

        public override string ToString() => $"[ENTITY: {GetType().Name}] Keys = {string.Join(", ", GetKeys())}";
    }

    [Serializable]
    public abstract class Entity<TKey> : Entity, IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; } = default!;

        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }

        public override object?[] GetKeys() => [Id];
    }

    /// <summary>Root of an aggregate: an entity with extra properties and a concurrency stamp.</summary>
    [Serializable]
    public abstract class AggregateRoot<TKey> : Entity<TKey>, Volo.Abp.Data.IHasExtraProperties
    {
        public virtual Volo.Abp.Data.ExtraPropertyDictionary ExtraProperties { get; protected set; } = new();

        public virtual string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");

        protected AggregateRoot()
        {
        }

        protected AggregateRoot(TKey id)
            : base(id)
        {
        }
    }

    public class EntityNotFoundException : AbpException
    {
        public Type? EntityType { get; set; }

        public object? Id { get; set; }

        public EntityNotFoundException()
        {
        }

        public EntityNotFoundException(Type entityType, object? id)
            : base(id == null
                ? $"There is no such an entity given id. Entity type: {entityType.FullName}"
                : $"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
        {
            EntityType = entityType;
            Id = id;
        }

        public EntityNotFoundException(string message)
            : base(message)
        {
        }
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    /// <summary>An entity that records when and by whom it was created and last modified.</summary>
    [Serializable]
    public abstract class AuditedEntity<TKey> : Entity<TKey>
    {
        public virtual DateTime CreationTime { get; set; }

        /// <summary>
        /// The save in AbpDbContext here fills only the times, while ABP also sets CreatorId and
        /// LastModifierId from the current user.
        /// </summary>
        public virtual Guid? CreatorId { get; set; }

        public virtual DateTime? LastModificationTime { get; set; }

        public virtual Guid? LastModifierId { get; set; }

        protected AuditedEntity()
        {
        }

        protected AuditedEntity(TKey id)
            : base(id)
        {
        }
    }

    /// <summary>An aggregate root that records when and by whom it was created and last modified.</summary>
    [Serializable]
    public abstract class AuditedAggregateRoot<TKey> : AggregateRoot<TKey>
    {
        public virtual DateTime CreationTime { get; set; }

        public virtual Guid? CreatorId { get; set; }

        public virtual DateTime? LastModificationTime { get; set; }

        public virtual Guid? LastModifierId { get; set; }

        protected AuditedAggregateRoot()
        {
        }

        protected AuditedAggregateRoot(TKey id)
            : base(id)
        {
        }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    using Volo.Abp.Domain.Entities;

    public interface IRepository
    {
    }

    public interface IRepository<TEntity, TKey> : IRepository
        where TEntity : class, IEntity<TKey>
    {
        Task<TEntity?> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default);

        Task<long> GetCountAsync(CancellationToken cancellationToken = default);

        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default);
    }
}

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService : ITransientDependency
    {
    }

    /// <summary>Base of domain services; the container sets <see cref="LazyServiceProvider"/>.</summary>
    public abstract class DomainService : IDomainService, IHasLazyServiceProvider
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected ILogger Logger => LazyServiceProvider?.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;

        /// <summary>
        /// With no IGuidGenerator registered this yields random GUIDs, while ABP registers a
        /// sequential generator by default.
        /// </summary>
        protected Volo.Abp.Guids.IGuidGenerator GuidGenerator =>
            LazyServiceProvider?.LazyGetService<Volo.Abp.Guids.IGuidGenerator>() ?? Volo.Abp.Guids.SimpleGuidGenerator.Instance;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    /// <summary>Generates random GUIDs.</summary>
    public class SimpleGuidGenerator : IGuidGenerator
    {
        public static SimpleGuidGenerator Instance { get; } = new();

        public virtual Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService
    {
    }

    /// <summary>Base of application services; the container sets <see cref="LazyServiceProvider"/>.</summary>
    public abstract class ApplicationService : IApplicationService, ITransientDependency, IHasLazyServiceProvider
    {
        /// <summary>
        /// Calls on this service run with no unit of work, validation or auditing interceptor in
        /// this stub, while ABP wraps each application service method in them.
        /// </summary>
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected ILogger Logger => LazyServiceProvider?.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;

        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();

        protected IObjectMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();
    }
}

namespace Volo.Abp.Application.Dtos
{
    [Serializable]
    public class PagedResultDto<T>
    {
        public long TotalCount { get; set; }

        public IReadOnlyList<T> Items { get; set; } = [];

        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }
    }

    [Serializable]
    public class PagedAndSortedResultRequestDto
    {
        public static int DefaultMaxResultCount { get; set; } = 10;

        public virtual string? Sorting { get; set; }

        public virtual int SkipCount { get; set; }

        /// <summary>
        /// No range is checked in this stub, while ABP rejects a MaxResultCount below 1 or above
        /// MaxMaxResultCount (1000 by default) and a negative SkipCount.
        /// </summary>
        public virtual int MaxResultCount { get; set; } = DefaultMaxResultCount;
    }
}

namespace Volo.Abp.DependencyInjection
{
    /// <summary>Marks a base class whose <see cref="LazyServiceProvider"/> the container sets after activation.</summary>
    public interface IHasLazyServiceProvider
    {
        IAbpLazyServiceProvider LazyServiceProvider { get; set; }
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        bool IsAuthenticated { get; }

        Guid? Id { get; }

        string? UserName { get; }
    }

    /// <summary>The user of the current HTTP request, read from its claims.</summary>
    public class CurrentUser(IHttpContextAccessor httpContextAccessor) : ICurrentUser
    {
        private ClaimsPrincipal? Principal => httpContextAccessor.HttpContext?.User;

        public bool IsAuthenticated => Id.HasValue;

        public Guid? Id => Guid.TryParse(Principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;

        public string? UserName => Principal?.FindFirst(ClaimTypes.Name)?.Value;
    }
}

namespace Volo.Abp.Validation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class DisableValidationAttribute : Attribute
    {
    }

    public class AbpValidationException : AbpException
    {
        public IList<System.ComponentModel.DataAnnotations.ValidationResult> ValidationErrors { get; } = [];

        public AbpValidationException()
        {
        }

        public AbpValidationException(string message)
            : base(message)
        {
        }
    }
}

namespace Volo.Abp.Auditing
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class DisableAuditingAttribute : Attribute
    {
    }
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : AbpException
    {
        public AbpAuthorizationException()
        {
        }

        public AbpAuthorizationException(string message)
            : base(message)
        {
        }

        public string? Code { get; set; }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    using Volo.Abp.Domain.Entities;

    /// <summary>The predicate form of FirstOrDefaultAsync that ABP's repository extensions give.</summary>
    public static class RepositoryAsyncExtensions
    {
        public static async Task<TEntity?> FirstOrDefaultAsync<TEntity, TKey>(
            this IRepository<TEntity, TKey> repository,
            Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
            where TEntity : class, IEntity<TKey>
        {
            // The query runs synchronously here and cancellationToken is ignored, while ABP's
            // extension passes the token to its asynchronous query executer.
            return (await repository.GetQueryableAsync()).Where(predicate).FirstOrDefault();
        }
    }
}
