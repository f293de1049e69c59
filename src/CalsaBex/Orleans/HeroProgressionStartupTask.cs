/*
 * Runs as an Orleans silo startup task that awaits the hero progression initializer, logs the
 * result, and then marks the OpenCode model catalog startup signal ready.
 */
using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;
using CalsaBex.Application;

namespace CalsaBex.Orleans;

internal sealed class HeroProgressionStartupTask : IStartupTask
{
    private readonly HeroProgressionStartupInitializer _initializer;
    private readonly OpenCodeModelCatalogStartupSignal _openCodeModelCatalogStartupSignal;
    private readonly ILogger<HeroProgressionStartupTask> _logger;

    public HeroProgressionStartupTask(
        HeroProgressionStartupInitializer initializer,
        OpenCodeModelCatalogStartupSignal openCodeModelCatalogStartupSignal,
        ILogger<HeroProgressionStartupTask> logger)
    {
        _initializer = initializer;
        _openCodeModelCatalogStartupSignal = openCodeModelCatalogStartupSignal;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for hero progression initialization");
        await _initializer.InitializeAsync(cancellationToken);
        _logger.LogInformation("Hero progression initialized successfully");

        // MarkReady is reached only after InitializeAsync completes; if initialization throws or
        // is cancelled, the exception leaves Execute first and this task never releases the
        // catalog refresh.
        _openCodeModelCatalogStartupSignal.MarkReady();
        _logger.LogInformation("OpenCode model catalog refresh is now allowed to start.");
    }
}
