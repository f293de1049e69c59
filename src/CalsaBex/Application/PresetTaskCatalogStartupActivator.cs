using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Hosted service that reads the preset task catalog snapshot once when the host starts and logs
/// the outcome, keeping no state.
/// </summary>
public class PresetTaskCatalogStartupActivator(
    IPresetTaskCatalogProvider presetTaskCatalogProvider,
    ILogger<PresetTaskCatalogStartupActivator> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Startup waits for the snapshot here, and any exception from the provider propagates out
        // of StartAsync.
        var snapshot = await presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
        foreach (var disabledItem in snapshot.DisabledItems)
        {
            // One warning per disabled item, with its diagnostic messages joined by " | ", so
            // messages "a" and "b" become "a | b".
            logger.LogWarning(
                "Task preset plugin {PresetTaskId} from {PluginRootPath} was disabled during startup validation. Status={Status}. Diagnostics={Diagnostics}",
                disabledItem.Id,
                disabledItem.PluginRootPath,
                disabledItem.Status,
                string.Join(" | ", disabledItem.Diagnostics.Select(diagnostic => diagnostic.Message)));
        }

        // The active count comes from Items, separately from DisabledItems.
        logger.LogInformation(
            "Validated {PresetTaskCount} active task preset plugins from '{PresetTaskGroupRoots}' during application startup. Disabled={DisabledPresetCount}.",
            snapshot.Items.Count,
            snapshot.FilePath,
            snapshot.DisabledItems.Count);
    }

    /// <summary>
    /// There is nothing to release on shutdown.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
        => Task.CompletedTask;
}
