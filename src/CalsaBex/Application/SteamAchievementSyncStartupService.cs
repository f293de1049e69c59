/*
 * Starts one incremental Steam achievement sync in the background when the host starts, so startup
 * does not wait on Steam or the grain.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application;

public sealed class SteamAchievementSyncStartupService : IHostedService
{
    private readonly ISteamAchievementSyncService _syncService;
    private readonly ILogger<SteamAchievementSyncStartupService> _logger;

    public SteamAchievementSyncStartupService(
        ISteamAchievementSyncService syncService,
        ILogger<SteamAchievementSyncStartupService> logger)
    {
        _syncService = syncService;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // No token is passed and StopAsync does nothing, so shutdown neither cancels nor waits for
        // this run; failures are logged as warnings instead of failing startup.
        _ = Task.Run(async () =>
        {
            try
            {
                await _syncService.SyncCompletedAchievementsAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Steam achievement startup reconciliation failed.");
            }
        });

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
