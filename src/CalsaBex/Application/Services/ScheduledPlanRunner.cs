/*
 * Singleton runner that hands each run to an IScheduledPlanExecutor obtained through the root
 * service provider's RunInUoWAsync. It passes the plan, trigger, cancellation token and skip
 * reason through unchanged and returns the executor's session response.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed class ScheduledPlanRunner : IScheduledPlanRunner, ISingletonDependency
{
    private readonly IRootServiceProvider _rootServiceProvider;

    public ScheduledPlanRunner(IRootServiceProvider rootServiceProvider)
    {
        _rootServiceProvider = rootServiceProvider;
    }

    public Task<Models.SessionResponseDto> RunAsync(
        Models.ScheduledPlan plan,
        string trigger,
        CancellationToken cancellationToken = default,
        string? confirmationSkippedReason = null) =>
        _rootServiceProvider.RunInUoWAsync<IScheduledPlanExecutor, Models.SessionResponseDto>(executor =>
            executor.RunAsync(plan, trigger, cancellationToken, confirmationSkippedReason));
}
