using Volo.Abp.Modularity;

namespace CalsaBex.Data.EntityFrameworkCore;

/// <summary>
/// Module for database migrations including DbUp pre-migrations.
/// Add this module to applications that need database migration support.
/// </summary>
[DependsOn(typeof(PCodeDataEntityFrameworkCoreModule))]
public class CalsaBexDataEFCoreMigrationsModule : AbpModule
{
}
