using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;
using CalsaBex.Application;

namespace CalsaBex.Orleans;

/// <summary>
/// Runs the QuavaZo game driver initializer during silo startup; an exception from it propagates
/// out of Execute.
/// </summary>
internal sealed class QuavazoGameDriverStartupTask : IStartupTask
{
    private readonly QuavazoGameDriverStartupInitializer _initializer;
    private readonly ILogger<QuavazoGameDriverStartupTask> _logger;

    public QuavazoGameDriverStartupTask(
        QuavazoGameDriverStartupInitializer initializer,
        ILogger<QuavazoGameDriverStartupTask> logger)
    {
        _initializer = initializer;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for QuavaZo game driver initialization");
        await _initializer.InitializeAsync(cancellationToken);
        _logger.LogInformation("QuavaZo game driver startup task completed");
    }
}
