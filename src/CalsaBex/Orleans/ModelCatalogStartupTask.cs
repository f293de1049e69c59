/*
 * Runs the model catalog initializer as an Orleans silo startup task and logs before and after it.
 * Any exception from the initializer propagates to the host, so the success message is written
 * only when initialization finishes.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

internal sealed class ModelCatalogStartupTask : IStartupTask
{
    private readonly ModelCatalogStartupInitializer _initializer;
    private readonly ILogger<ModelCatalogStartupTask> _logger;

    public ModelCatalogStartupTask(
        ModelCatalogStartupInitializer initializer,
        ILogger<ModelCatalogStartupTask> logger)
    {
        _initializer = initializer;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for model catalog initialization");
        // The startup token is passed through so that initialization can stop if silo startup is
        // cancelled.
        await _initializer.InitializeAsync(cancellationToken);
        _logger.LogInformation("Model catalog initialized successfully");
    }
}
