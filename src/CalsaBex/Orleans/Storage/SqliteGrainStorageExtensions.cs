/*
 * Registers the SQLite storage as a named Orleans grain storage provider. It configures options
 * under that name and builds a storage instance together with its own schema initializer, layout
 * guard and connection factory. Only the shard router is a container singleton shared by every
 * registration.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Orleans.Configuration;
using Orleans.Runtime.Hosting;
using Orleans.Storage;

namespace CalsaBex.Orleans.Storage;

internal static class SqliteGrainStorageExtensions
{
    public static IServiceCollection AddSqliteGrainStorage(
        this IServiceCollection services,
        string name,
        Action<SqliteGrainStorageOptions> configureOptions)
    {
        // One shared router for all named providers registered this way.
        services.AddSingleton<SqliteGrainShardRouter>();
        // Options are stored under the provider name and read back with IOptionsMonitor.Get(name),
        // so different providers can use different shard roots and counts.
        services.Configure(name, configureOptions);
        services.AddGrainStorage(name, (sp, _) =>
        {
            var optionsMonitor = sp.GetRequiredService<IOptionsMonitor<SqliteGrainStorageOptions>>();
            var options = optionsMonitor.Get(name);
            // Wrapping the named instance in an IOptions lets the dependents below receive it
            // without knowing the name.
            var wrappedOptions = Options.Create(options);
            var shardSelector = sp.GetRequiredService<SqliteGrainShardRouter>();
            // The schema initializer, layout guard and connection factory are built here rather
            // than resolved from the container, so each named provider gets its own set.
            var schemaInitializer = ActivatorUtilities.CreateInstance<SqliteGrainShardSchemaInitializer>(sp, wrappedOptions);
            var layoutGuard = ActivatorUtilities.CreateInstance<SqliteGrainShardLayoutGuard>(sp, wrappedOptions);
            var connectionFactory = ActivatorUtilities.CreateInstance<SqliteGrainShardConnectionFactory>(
                sp,
                wrappedOptions,
                schemaInitializer,
                layoutGuard);
            // ActivatorUtilities fills constructor parameters from the supplied arguments by type
            // and resolves the logger from the container.
            return ActivatorUtilities.CreateInstance<SqliteGrainStorage>(sp, name, wrappedOptions, shardSelector, connectionFactory);
        });
        return services;
    }
}
