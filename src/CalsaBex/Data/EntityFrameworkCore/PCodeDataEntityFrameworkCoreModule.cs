using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;
using CalsaBex.Data.Relational;
using CalsaBex.DomainServices;
using CalsaBex.Telemetry;

namespace CalsaBex.Data.EntityFrameworkCore;

[DependsOn(
    typeof(AbpDataModule),
    typeof(AbpEntityFrameworkCoreModule),
    typeof(CalsaBexDataRelationalModule),
    typeof(CalsaBexDomainServiceModule)
)]
public class PCodeDataEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        base.ConfigureServices(context);

        var configuration = context.Services.GetConfiguration();
        context.Services.AddCalsaBexDatabaseTelemetry();
        // Registered before the options below; with includeAllEntities, every entity gets a
        // default repository, not only aggregate roots.
        context.Services.AddAbpDbContext<CalsaBexDbContext>(options =>
        {
            /* Remove "includeAllEntities" to disable default repositories */
            options.AddDefaultRepositories(includeAllEntities: true);
        });

        Configure<AbpDbContextOptions>(options =>
        {
            /* The main point to change your DBMS. */
            options.Configure<CalsaBexDbContext>(ctx =>
            {
                // The connection string is read inside the per-context callback, so a missing
                // value fails only when a CalsaBexDbContext is first configured, not at startup.
                var connectionString = configuration.GetConnectionString("Default")
                    ?? throw new InvalidOperationException(
                        "SQLite connection string was not configured. Leave ConnectionStrings:Default unset to auto-generate it or provide a SQLite Data Source=... value.");

                // GetService rather than GetRequiredService, so contexts still build without
                // telemetry when no interceptor is registered.
                var telemetryInterceptor = ctx.ServiceProvider.GetService<DatabaseCommandTelemetryInterceptor>();
                if (telemetryInterceptor != null)
                {
                    ctx.DbContextOptions.AddInterceptors(telemetryInterceptor);
                }

                ctx.DbContextOptions.UseSqlite(connectionString, sqliteOptions =>
                {
                    // Timeout is in seconds; the batch size caps how many statements one
                    // SaveChanges sends per round trip.
                    sqliteOptions.CommandTimeout(60);
                    sqliteOptions.MaxBatchSize(50);
                    // The migrations are compiled into the same assembly as the DbContext, so this
                    // name must match that assembly's name or migrations will not be found.
                    sqliteOptions.MigrationsAssembly(typeof(CalsaBexDbContext).Assembly.GetName().Name);
                });
            });
        });

        context.Services.AddTransient<IEntityFrameworkCoreCalsaBexDbContextSchemaMigrator, EntityFrameworkCoreCalsaBexDbContextSchemaMigrator>();
        context.Services.AddTransient<DbUpMigrator>();
    }
}
