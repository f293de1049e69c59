/*
 * Registers the data-layer services with dependency injection when ABP configures the module. It
 * adds the LinqToDB runtime context factory, several EF Core–backed repositories, and, for each
 * separately stored data group, a set of shard resolver or schema initializer, connection factory,
 * startup initializer and repository or store. Shard resolvers, schema initializers, connection
 * factories and startup initializers are singletons, so every consumer in the process shares one
 * instance. Repositories, stores and services are transient and built anew on each resolution.
 * Three reset targets share one interface; the primary-database target, defined here, deletes
 * relational rows through the cleanup service and then vacuums.
 */
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.Application.Services;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.Data.Relational;
using CalsaBex.DomainServices;
using CalsaBex.QuavazoStatistics.Infrastructure;
using CalsaBex.QuavazoStatistics.Repositories;
using CalsaBex.CalreroInputStorage.Infrastructure;
using CalsaBex.CalreroInputStorage.Repositories;
using CalsaBex.HeroExecutionStatistics.Infrastructure;
using CalsaBex.HeroExecutionStatistics.Repositories;
using CalsaBex.HeroExecutionStatistics.Routing;
using CalsaBex.HeroHistoryStorage.Infrastructure;
using CalsaBex.HeroHistoryStorage.Repositories;
using CalsaBex.HeroHistoryStorage.Routing;
using CalsaBex.HistoricalTimeline.Infrastructure;
using CalsaBex.HistoricalTimeline.Repositories;
using CalsaBex.HistoricalTimeline.Routing;
using CalsaBex.MessageStorage.Infrastructure;
using CalsaBex.MessageStorage.Repositories;
using CalsaBex.MessageStorage.Routing;
using Volo.Abp.Modularity;
using Microsoft.Extensions.Logging;
namespace CalsaBex.Data.LinqToDb;

/// <summary>
/// DependsOn makes ABP configure the relational and EF Core modules before this one, so their
/// registrations are in place before these are added.
/// </summary>
[DependsOn(
    typeof(CalsaBexDataRelationalModule),
    typeof(PCodeDataEntityFrameworkCoreModule))]
public class CalsaBexDataLinqToDbModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Transient is enough here because the factory holds nothing but the injected DbContext
        // provider; each repository resolution gets its own instance.
        context.Services.AddTransient<LinqToDbRelationalRuntimeContextFactory>();
        context.Services.AddTransient<IProjectRepository, EfCoreProjectRepository>();
        context.Services.AddTransient<IHeroRepository, EfCoreHeroRepository>();
        context.Services.AddTransient<ISessionRepository, EfCoreSessionRepository>();
        context.Services.AddTransient<ISessionStateRecordRepository, EfCoreSessionStateRecordRepository>();
        context.Services.AddTransient<IUserSoulFavoriteRepository, EfCoreUserSoulFavoriteRepository>();
        context.Services.AddSingleton<HeroHistoryShardResolver>();
        context.Services.AddSingleton<ShardedHeroHistorySchemaInitializer>();
        context.Services.AddSingleton<ShardedHeroHistoryConnectionFactory>();
        context.Services.AddSingleton<HeroHistoryStartupInitializer>();
        context.Services.AddTransient<IHeroHistoryRepository, SqliteHeroHistoryRepository>();
        context.Services.AddSingleton<HeroExecutionStatisticsShardResolver>();
        // Forwards the interface to the concrete singleton registered just above, so both service
        // types resolve to one shared instance instead of two.
        context.Services.AddSingleton<IHeroExecutionStatisticsShardResolver>(
            static sp => sp.GetRequiredService<HeroExecutionStatisticsShardResolver>());
        context.Services.AddSingleton<ShardedHeroExecutionStatisticsSchemaInitializer>();
        context.Services.AddSingleton<ShardedHeroExecutionStatisticsConnectionFactory>();
        context.Services.AddSingleton<HeroExecutionStatisticsStartupInitializer>();
        context.Services.AddTransient<IHeroExecutionStatisticsStore, SqliteHeroExecutionStatisticsStore>();
        context.Services.AddTransient<IHeroBattleReportReader, SqliteHeroBattleReportReader>();
        context.Services.AddSingleton<QuavazoStatisticsSchemaInitializer>();
        context.Services.AddSingleton<QuavazoStatisticsConnectionFactory>();
        context.Services.AddSingleton<QuavazoStatisticsStartupInitializer>();
        context.Services.AddTransient<IQuavazoStatisticsRepository, SqliteQuavazoStatisticsRepository>();
        context.Services.AddSingleton<CalreroInputSchemaInitializer>();
        context.Services.AddSingleton<CalreroInputConnectionFactory>();
        context.Services.AddTransient<ICalreroInputStore, SqliteCalreroInputStore>();
        context.Services.AddSingleton<WeeklyTimelineShardResolver>();
        context.Services.AddSingleton<ShardedHistoricalTimelineSchemaInitializer>();
        context.Services.AddSingleton<ShardedHistoricalTimelineConnectionFactory>();
        context.Services.AddSingleton<HistoricalTimelineStartupInitializer>();
        context.Services.AddTransient<IHistoricalTimelineRepository, SqliteHistoricalTimelineRepository>();
        context.Services.AddSingleton<SessionMessageShardResolver>();
        context.Services.AddSingleton<ShardedMessageSchemaInitializer>();
        context.Services.AddSingleton<ShardedMessageConnectionFactory>();
        context.Services.AddSingleton<MessageStorageStartupInitializer>();
        context.Services.AddTransient<ISessionMessageStore, SqliteSessionMessageStore>();
        context.Services.AddTransient<IMessageDatabaseFileQueryService, MessageDatabaseFileQueryService>();
        context.Services.AddTransient<IMessageDatabaseFileOperationService, MessageDatabaseFileOperationService>();
        context.Services.AddTransient<IDatabaseStatisticsService, EfCoreDatabaseStatisticsService>();
        context.Services.AddTransient<IDatabaseCleanupService, EfCoreDatabaseCleanupService>();
        // Registrations under the same interface accumulate rather than replace each other.
        // Resolving IEnumerable<ISystemResetTarget> yields all three in this order, while
        // resolving a single ISystemResetTarget yields the last one.
        context.Services.AddTransient<ISystemResetTarget, PrimaryDatabaseResetTarget>();
        context.Services.AddTransient<ISystemResetTarget, MessageDatabaseResetTarget>();
        context.Services.AddTransient<ISystemResetTarget, SkippedSecondaryStoresResetTarget>();
    }
}

/// <summary>
/// Reset target for the main relational database. It deletes every row through the cleanup service,
/// then vacuums, and reports the deleted row count.
/// </summary>
internal sealed class PrimaryDatabaseResetTarget(
    IDatabaseCleanupService cleanupService,
    ILogger<PrimaryDatabaseResetTarget> logger) : ISystemResetTarget
{
    public string Name => "primary-database";
    public SystemResetTargetKind Kind => SystemResetTargetKind.Database;
    public async Task<SystemResetTargetOutcome> ResetAsync(CancellationToken cancellationToken)
    {
        int deleted;
        // If the delete fails, the outcome is Failed with zero rows, and the log message reports
        // that the transaction was rolled back.
        try { deleted = await cleanupService.DeleteAllRelationalDataAsync(cancellationToken); }
        catch (Exception ex)
        {
            logger.LogError(ex, "Primary database reset failed; the transaction was rolled back");
            return new(SystemResetTargetStatus.Failed, 0, "Primary database delete failed and was rolled back.");
        }
        // Vacuum runs only after a successful delete. Its failure is logged as a warning and
        // leaves the outcome unchanged, because the rows are already gone.
        try { await cleanupService.VacuumDatabaseAsync(cancellationToken); }
        catch (Exception ex) { logger.LogWarning(ex, "Vacuum after primary database reset failed; rows were already deleted"); }
        // Succeeded carries the delete's row count. For example, 1200 deleted rows followed by a
        // failed vacuum still returns Succeeded with 1200.
        return new(SystemResetTargetStatus.Succeeded, deleted, "Primary database rows cleared");
    }
}
