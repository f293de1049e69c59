using Microsoft.Extensions.Logging;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

/// <summary>
/// Wakes the single scheduled-message dispatcher grain at silo startup; its activation restores
/// the due-time index and registers the release timer.
/// </summary>
internal sealed class ScheduledMessageDispatcherStartupTask : IStartupTask
{
    private readonly global::Orleans.IGrainFactory _grainFactory;
    private readonly ILogger<ScheduledMessageDispatcherStartupTask> _logger;

    public ScheduledMessageDispatcherStartupTask(
        global::Orleans.IGrainFactory grainFactory,
        ILogger<ScheduledMessageDispatcherStartupTask> logger)
    {
        _grainFactory = grainFactory;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for scheduled message dispatcher activation");
        await _grainFactory.GetScheduledMessageDispatcherGrain().EnsureStartedAsync();
        _logger.LogInformation("Scheduled message dispatcher activated");
    }
}
