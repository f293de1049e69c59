// Stand-in for the Volo.Abp.EntityFrameworkCore package, which the registry does not serve: the
// DbContext is built from the options configured for it, repositories run on EF Core, and a
// DbContext opened inside a unit of work lives and is saved with it.
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;
using Volo.Abp.Uow;

namespace Volo.Abp.EntityFrameworkCore
{
    public class AbpEntityFrameworkCoreModule : AbpModule
    {
    }

    public abstract class AbpDbContext<TDbContext>(DbContextOptions<TDbContext> options) : DbContext(options)
        where TDbContext : DbContext
    {
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Only the provider is recorded here, while ABP's OnModelCreating also sets up its
            // global query filters, such as soft delete and multi-tenancy, for each entity.
            modelBuilder.SetDatabaseProvider(Database.ProviderName);
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// As ABP does on save, an added entity with no creation time gets the current time and a
        /// modified one its modification time.
        /// </summary>
        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            // This loop only sets the two times, while ABP's save also gives a modified aggregate
            // root a new ConcurrencyStamp.
            foreach (var entry in ChangeTracker.Entries())
            {
                if (entry.State == EntityState.Added && entry.Metadata.FindProperty("CreationTime") is not null &&
                    entry.Property("CreationTime").CurrentValue is DateTime creationTime && creationTime == default)
                {
                    // Times are taken in UTC here, while ABP takes them from its clock, which by
                    // default gives local time.
                    entry.Property("CreationTime").CurrentValue = DateTime.UtcNow;
                }
                else if (entry.State == EntityState.Modified && entry.Metadata.FindProperty("LastModificationTime") is not null)
                {
                    entry.Property("LastModificationTime").CurrentValue = DateTime.UtcNow;
                }
            }

            try
            {
                return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            }
            catch (DbUpdateConcurrencyException ex)
            {
                throw new AbpDbConcurrencyException(ex.Message, ex);
            }
        }
    }

    /// <summary>The provider the model is built for, kept on the model as ABP does.</summary>
    public static class AbpModelBuilderExtensions
    {
        private const string ModelDatabaseProviderAnnotationKey = "_Abp_DatabaseProvider";

        public static void SetDatabaseProvider(this ModelBuilder modelBuilder, string? providerName)
        {
            modelBuilder.Model.SetAnnotation(ModelDatabaseProviderAnnotationKey, providerName);
        }

        public static bool IsUsingPostgreSql(this ModelBuilder modelBuilder)
        {
            return modelBuilder.Model.FindAnnotation(ModelDatabaseProviderAnnotationKey)?.Value is string providerName
                && providerName.Contains("PostgreSQL", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class AbpDbContextConfigurationContext(string? connectionString, IServiceProvider serviceProvider, DbContextOptionsBuilder dbContextOptions)
    {
        public string? ConnectionString { get; } = connectionString;

        public IServiceProvider ServiceProvider { get; } = serviceProvider;

        public DbContextOptionsBuilder DbContextOptions { get; } = dbContextOptions;
    }

    public class AbpDbContextConfigurationContext<TDbContext>(string? connectionString, IServiceProvider serviceProvider, DbContextOptionsBuilder<TDbContext> dbContextOptions)
        : AbpDbContextConfigurationContext(connectionString, serviceProvider, dbContextOptions)
        where TDbContext : DbContext
    {
        public new DbContextOptionsBuilder<TDbContext> DbContextOptions { get; } = dbContextOptions;
    }

    public class AbpDbContextOptions
    {
        internal List<Action<AbpDbContextConfigurationContext>> DefaultConfigureActions { get; } = [];

        internal Dictionary<Type, List<Action<AbpDbContextConfigurationContext>>> ConfigureActions { get; } = [];

        public void Configure(Action<AbpDbContextConfigurationContext> action) => DefaultConfigureActions.Add(action);

        public void Configure<TDbContext>(Action<AbpDbContextConfigurationContext<TDbContext>> action)
            where TDbContext : DbContext
        {
            if (!ConfigureActions.TryGetValue(typeof(TDbContext), out var actions))
            {
                ConfigureActions[typeof(TDbContext)] = actions = [];
            }

            actions.Add(context => action((AbpDbContextConfigurationContext<TDbContext>)context));
        }

        internal DbContextOptions<TDbContext> Build<TDbContext>(IServiceProvider serviceProvider)
            where TDbContext : DbContext
        {
            var name = typeof(TDbContext).GetCustomAttribute<ConnectionStringNameAttribute>()?.Name ?? "Default";
            // A missing named connection string gives null here, while ABP's resolver falls back
            // to the Default one.
            var connectionString = serviceProvider.GetService<IConfiguration>()?.GetConnectionString(name);
            var builder = new DbContextOptionsBuilder<TDbContext>();
            var context = new AbpDbContextConfigurationContext<TDbContext>(connectionString, serviceProvider, builder);
            // With no action configured, the options come back with no provider, whereas ABP
            // throws when a DbContext has no configuration.
            var actions = ConfigureActions.TryGetValue(typeof(TDbContext), out var specific) ? specific : DefaultConfigureActions;
            foreach (var action in actions)
            {
                action(context);
            }

            return builder.Options;
        }
    }

    public class AbpDbContextRegistrationOptions
    {
        public bool RegisterDefaultRepositories { get; private set; }

        public bool IncludeAllEntitiesForDefaultRepositories { get; private set; }

        public AbpDbContextRegistrationOptions AddDefaultRepositories(bool includeAllEntities = false)
        {
            RegisterDefaultRepositories = true;
            IncludeAllEntitiesForDefaultRepositories = includeAllEntities;
            return this;
        }
    }

    public interface IDbContextProvider<TDbContext>
        where TDbContext : DbContext
    {
        Task<TDbContext> GetDbContextAsync();
    }

    /// <summary>Inside a unit of work, its own DbContext; outside one, the scope's DbContext.</summary>
    public class UnitOfWorkDbContextProvider<TDbContext>(IUnitOfWorkManager unitOfWorkManager, IServiceProvider serviceProvider) : IDbContextProvider<TDbContext>
        where TDbContext : DbContext
    {
        public Task<TDbContext> GetDbContextAsync()
        {
            var unitOfWork = unitOfWorkManager.Current;
            if (unitOfWork == null)
            {
                // ABP throws here, since it creates a DbContext only inside a unit of work, while
                // this stub hands out the scope's DbContext instead.
                return Task.FromResult(serviceProvider.GetRequiredService<TDbContext>());
            }

            // The DbContext is kept per type here, while ABP keys it by type and connection
            // string.
            return Task.FromResult((TDbContext)unitOfWork.GetOrAddDbContext(
                typeof(TDbContext),
                () => ActivatorUtilities.CreateInstance<TDbContext>(serviceProvider)));
        }
    }

    public static class AbpEfCoreServiceCollectionExtensions
    {
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, Action<AbpDbContextRegistrationOptions>? optionsBuilder = null)
            where TDbContext : DbContext
        {
            var registration = new AbpDbContextRegistrationOptions();
            optionsBuilder?.Invoke(registration);

            services.TryAddTransient(serviceProvider =>
                serviceProvider.GetRequiredService<IOptions<AbpDbContextOptions>>().Value.Build<TDbContext>(serviceProvider));
            services.TryAddScoped<TDbContext>();
            services.TryAddTransient<IDbContextProvider<TDbContext>, UnitOfWorkDbContextProvider<TDbContext>>();

            // The includeAllEntities setting is ignored, so every DbSet entity with an IEntity<>
            // key gets a repository, while ABP by default serves only aggregate roots and also
            // registers the read-only, basic and key-less repository interfaces.
            if (registration.RegisterDefaultRepositories)
            {
                foreach (var property in typeof(TDbContext).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!property.PropertyType.IsGenericType || property.PropertyType.GetGenericTypeDefinition() != typeof(DbSet<>))
                    {
                        continue;
                    }

                    var entityType = property.PropertyType.GenericTypeArguments[0];
                    var entityInterface = entityType.GetInterfaces()
                        .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>));
                    if (entityInterface == null)
                    {
                        continue;
                    }

                    var keyType = entityInterface.GenericTypeArguments[0];
                    services.TryAddTransient(
                        typeof(IRepository<,>).MakeGenericType(entityType, keyType),
                        typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType, keyType));
                }
            }

            return services;
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore.Modeling
{
    public static class AbpEntityTypeBuilderExtensions
    {
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        /// <summary>Maps the members that the ABP base types add: the extra properties, as JSON text.</summary>
        public static void ConfigureByConvention(this EntityTypeBuilder b)
        {
            // Only ExtraProperties is mapped here, while ABP's ConfigureByConvention also makes
            // ConcurrencyStamp a concurrency token of at most 40 characters and maps the audit and
            // soft-delete columns.
            if (!typeof(IHasExtraProperties).IsAssignableFrom(b.Metadata.ClrType))
            {
                return;
            }

            b.Property<ExtraPropertyDictionary>(nameof(IHasExtraProperties.ExtraProperties))
                .HasColumnName(nameof(IHasExtraProperties.ExtraProperties))
                .HasConversion(
                    value => JsonSerializer.Serialize(value, JsonOptions),
                    json => string.IsNullOrWhiteSpace(json)
                        ? new ExtraPropertyDictionary()
                        : JsonSerializer.Deserialize<ExtraPropertyDictionary>(json, JsonOptions) ?? new ExtraPropertyDictionary(),
                    new ValueComparer<ExtraPropertyDictionary>(
                        (left, right) => JsonSerializer.Serialize(left, JsonOptions) == JsonSerializer.Serialize(right, JsonOptions),
                        value => JsonSerializer.Serialize(value, JsonOptions).GetHashCode(),
                        value => new ExtraPropertyDictionary(value)));
        }
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    /// <summary>A repository on the DbContext that the provider hands out.</summary>
    public class EfCoreRepository<TDbContext, TEntity, TKey>(IDbContextProvider<TDbContext> dbContextProvider)
        : IRepository<TEntity, TKey>, ITransientDependency, IHasLazyServiceProvider
        where TDbContext : DbContext
        where TEntity : class, IEntity<TKey>
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected IDbContextProvider<TDbContext> DbContextProvider { get; } = dbContextProvider;

        protected virtual Task<TDbContext> GetDbContextAsync() => DbContextProvider.GetDbContextAsync();

        protected async Task<DbSet<TEntity>> GetDbSetAsync() => (await GetDbContextAsync()).Set<TEntity>();

        public virtual async Task<IQueryable<TEntity>> GetQueryableAsync() => await GetDbSetAsync();

        /// <summary>Outside a unit of work each change is saved at once, as ABP's own per-call unit of work does.</summary>
        protected async Task SaveIfNeededAsync(DbContext dbContext, bool autoSave, CancellationToken cancellationToken)
        {
            if (autoSave || LazyServiceProvider?.LazyGetService<IUnitOfWorkManager>()?.Current == null)
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }
        }

        public virtual async Task<TEntity?> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            // Every read here ignores includeDetails, while ABP loads the entity's details when it
            // is true.
            return await (await GetDbSetAsync()).FindAsync([id], cancellationToken);
        }

        public virtual async Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            return await (await GetDbSetAsync()).Where(predicate).FirstOrDefaultAsync(cancellationToken);
        }

        public virtual async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            return await FindAsync(id, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity), id);
        }

        public virtual async Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            return await (await GetDbSetAsync()).ToListAsync(cancellationToken);
        }

        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            return await (await GetDbSetAsync()).Where(predicate).ToListAsync(cancellationToken);
        }

        public virtual async Task<long> GetCountAsync(CancellationToken cancellationToken = default)
        {
            return await (await GetDbSetAsync()).LongCountAsync(cancellationToken);
        }

        public virtual async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            var entry = await dbContext.Set<TEntity>().AddAsync(entity, cancellationToken);
            await SaveIfNeededAsync(dbContext, autoSave, cancellationToken);
            return entry.Entity;
        }

        public virtual async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            if (dbContext.Entry(entity).State == EntityState.Detached)
            {
                dbContext.Update(entity);
            }

            await SaveIfNeededAsync(dbContext, autoSave, cancellationToken);
            return entity;
        }

        public virtual async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            // The row is always removed here, while ABP turns deleting an ISoftDelete entity into
            // setting IsDeleted.
            dbContext.Set<TEntity>().Remove(entity);
            await SaveIfNeededAsync(dbContext, autoSave, cancellationToken);
        }

        public virtual async Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var entity = await FindAsync(id, cancellationToken: cancellationToken);
            if (entity != null)
            {
                await DeleteAsync(entity, autoSave, cancellationToken);
            }
        }
    }
}
