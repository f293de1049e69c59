/*
 * Runs as an Orleans silo startup task that awaits the secondary profession catalog initializer.
 * An exception or cancellation from InitializeAsync propagates out of Execute, so the success
 * message is logged only after initialization finishes.
 */
using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;
using CalsaBex.Application;

namespace CalsaBex.Orleans;

internal sealed class SecondaryProfessionCatalogStartupTask : IStartupTask
{
    private readonly SecondaryProfessionCatalogStartupInitializer _initializer;
    private readonly ILogger<SecondaryProfessionCatalogStartupTask> _logger;

    public SecondaryProfessionCatalogStartupTask(
        SecondaryProfessionCatalogStartupInitializer initializer,
        ILogger<SecondaryProfessionCatalogStartupTask> logger)
    {
        _initializer = initializer;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for secondary profession catalog initialization");
        await _initializer.InitializeAsync(cancellationToken);
        _logger.LogInformation("Secondary profession catalog initialized successfully");
    }
}
