using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Providers;

namespace CalsaBex.Application;

/// <summary>
/// Warms the OpenCode runtime up at start, or records it as skipped when OpenCode is disabled,
/// and then opens the runtime startup signal whatever the outcome.
/// </summary>
public sealed class OpenCodeRuntimeStartupInitializer(
    OpenCodeRuntimeCoordinator coordinator,
    OpenCodeRuntimeStartupSignal signal,
    IOptions<OpenCodeSettings> settings,
    ILogger<OpenCodeRuntimeStartupInitializer> logger)
{
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var value = settings.Value;
            var snapshot = value.Enabled
                ? await coordinator.WarmupAsync(value, cancellationToken: cancellationToken)
                : await coordinator.MarkSkippedAsync(value, cancellationToken: cancellationToken);
            logger.LogInformation("OpenCode runtime startup finished: {Status} ({Stage}). {Error}",
                snapshot.Status, snapshot.LifecycleStage, snapshot.LastError);
        }
        finally
        {
            signal.MarkReady();
        }
    }
}

/// <summary>
/// Refreshes the OpenCode model catalog once hero progression has initialized, when OpenCode is
/// enabled.
/// </summary>
public sealed class OpenCodeModelCatalogStartupInitializer(
    OpenCodeModelCatalogRefreshService refreshService,
    OpenCodeModelCatalogStartupSignal signal,
    IOptions<OpenCodeSettings> settings,
    ILogger<OpenCodeModelCatalogStartupInitializer> logger)
{
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        if (!settings.Value.Enabled)
        {
            logger.LogInformation("OpenCode model catalog refresh skipped because AI:OpenCode:Enabled is false.");
            return;
        }

        await signal.WaitAsync(cancellationToken);
        await refreshService.RefreshAsync(cancellationToken);
    }
}

/// <summary>
/// Runs the OpenCode runtime startup in the background, so the host does not wait for a server
/// to start.
/// </summary>
public sealed class OpenCodeRuntimeStartupActivator(
    OpenCodeRuntimeStartupInitializer initializer,
    ILogger<OpenCodeRuntimeStartupActivator> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await initializer.InitializeAsync(stoppingToken);
        }
        catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
        {
            logger.LogWarning(ex, "OpenCode runtime startup failed.");
        }
    }
}

/// <summary>
/// Runs the OpenCode model catalog refresh in the background; it waits for hero progression,
/// which starts after the hosted services.
/// </summary>
public sealed class OpenCodeModelCatalogStartupActivator(
    OpenCodeModelCatalogStartupInitializer initializer,
    ILogger<OpenCodeModelCatalogStartupActivator> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await initializer.InitializeAsync(stoppingToken);
        }
        catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
        {
            logger.LogWarning(ex, "OpenCode model catalog startup refresh failed.");
        }
    }
}
