using Microsoft.Extensions.Logging;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

/// <summary>
/// Wakes the single scheduled-plan scheduler grain at silo startup, so its tick timer runs
/// without waiting for the first plan change or manual run.
/// </summary>
internal sealed class ScheduledPlanSchedulerStartupTask : IStartupTask
{
    private readonly global::Orleans.IGrainFactory _grainFactory;
    private readonly ILogger<ScheduledPlanSchedulerStartupTask> _logger;

    public ScheduledPlanSchedulerStartupTask(
        global::Orleans.IGrainFactory grainFactory,
        ILogger<ScheduledPlanSchedulerStartupTask> logger)
    {
        _grainFactory = grainFactory;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for scheduled plan scheduler activation");
        await _grainFactory.GetScheduledPlanSchedulerGrain().EnsureStartedAsync();
        _logger.LogInformation("Scheduled plan scheduler activated");
    }
}
