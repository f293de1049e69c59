/*
 * Registers the debug database options, repository, error logger, schema initializer and cleanup
 * service for dependency injection when the ABP module system configures services.
 */
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.DebugData.Infrastructure;
using CalsaBex.DebugData.Options;
using CalsaBex.DebugData.Repositories;
using CalsaBex.DebugData.Services;
using Volo.Abp.Modularity;

namespace CalsaBex.DebugData;

[DependsOn()]
public class CalsaBexDebugDataModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var services = context.Services;

        // Options come from the DebugDatabase configuration section, so its keys must match the
        // DebugDatabaseOptions property names.
        services.AddOptions<DebugDatabaseOptions>()
            .BindConfiguration("DebugDatabase");

        services.AddSingleton<IDebugMessageRepository, LinqToDbDebugMessageRepository>();
        services.AddSingleton<IDeserializationErrorLogger, DeserializationErrorLogger>();
        services.AddSingleton<DebugDatabaseSchemaInitializer>();
        services.AddSingleton<DebugDatabaseCleanupService>();
    }
}
