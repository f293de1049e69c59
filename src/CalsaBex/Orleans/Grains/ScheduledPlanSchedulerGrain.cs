/*
 * Runs a timer-driven scheduler that claims due plans and quota-triggered plans from a store, then
 * starts each one through a runner without awaiting it. Activation registers the timer with a zero
 * due time, so the first evaluation fires at once, and then reconciles the store's input files.
 * Evaluations come from the tick and from NotifyPlansChangedAsync. Manual and confirmed starts
 * look a plan up by id instead of claiming it. Every started run goes into a shared task list,
 * which is pruned of completed tasks after each batch and awaited on deactivation.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans.Concurrency;
using Orleans.Runtime;
using CalsaBex.Application.Services;
using CalsaBex.Models;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans.Grains;

/// <summary>
/// Evaluates the scheduled-plan store on a fixed tick and starts due plans.
///
/// On each evaluation the store claims the plans that are due, and then the
/// plans triggered by the latest token usage. Projects whose plans changed are
/// notified. Every claimed run is started once and is not retried.
/// </summary>
public sealed class ScheduledPlanSchedulerGrain : Grain, IScheduledPlanSchedulerGrain
{
    private IScheduledPlanStore _store;
    private IScheduledPlanRunner _runner;
    private ITokenMonitorUsageMonitor _tokenMonitorUsageMonitor;
    private IScheduledPlanChangeNotifier _changeNotifier;
    private TimeProvider _timeProvider;
    private ScheduledPlanSchedulerOptions _options;
    private ILogger<ScheduledPlanSchedulerGrain> _logger;

    private IGrainTimer? _timer;
    /// <summary>
    /// Holds run tasks that the launching calls did not await. Entries are removed only once they
    /// complete, so deactivation can wait for any run still going.
    /// </summary>
    private readonly List<Task> _runningTasks;

    public ScheduledPlanSchedulerGrain(
        IScheduledPlanStore store,
        IScheduledPlanRunner runner,
        ITokenMonitorUsageMonitor tokenMonitorUsageMonitor,
        IScheduledPlanChangeNotifier changeNotifier,
        TimeProvider timeProvider,
        ScheduledPlanSchedulerOptions options,
        ILogger<ScheduledPlanSchedulerGrain> logger)
    {
        _store = store;
        _runner = runner;
        _tokenMonitorUsageMonitor = tokenMonitorUsageMonitor;
        _changeNotifier = changeNotifier;
        _timeProvider = timeProvider;
        _options = options;
        _logger = logger;
        _runningTasks = [];
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // A timer is registered only when none is held. KeepAlive stops the grain from being
        // deactivated for idleness while the timer exists.
        _timer ??= this.RegisterGrainTimer(
            OnTickAsync,
            new GrainTimerCreationOptions(TimeSpan.Zero, _options.TickInterval) { KeepAlive = true });

        // The helper logs reconciliation failures itself, so activation continues even when the
        // store cannot reconcile.
        await ReconcileInputFilesAsync();
        await base.OnActivateAsync(cancellationToken);
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        _timer?.Dispose();
        _timer = null;

        // Deactivation stops new scans, but waits for runs that were already claimed.
        await Task.WhenAll(_runningTasks.ToArray());
        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    /// <summary>
    /// Calling any grain method activates the grain, and activation starts the timer, so this
    /// method needs no body.
    /// </summary>
    public Task EnsureStartedAsync() => Task.CompletedTask;

    public Task NotifyPlansChangedAsync() => EvaluateDueAsync("plans-changed");

    public async Task StartManualRunAsync(string planId)
    {
        ScheduledPlan? plan;
        try
        {
            plan = await _store.FindAsync(planId);
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Manual run of scheduled plan {PlanId} could not read the plan file.",
                planId);
            return;
        }

        if (plan is null)
        {
            _logger.LogWarning(
                "Manual run of scheduled plan {PlanId} was skipped: the plan no longer exists.",
                planId);
            return;
        }

        // The run is not awaited. This call returns once the task is recorded, and a failed run
        // shows up only in the log written by RunClaimedAsync.
        _runningTasks.Add(RunClaimedAsync(plan, "manual"));
        // Pruning after each add keeps the list from growing with every call. The new task stays
        // in the list if it is still running.
        _runningTasks.RemoveAll(task => task.IsCompleted);
    }

    public async Task StartConfirmedRunAsync(string planId)
    {
        ScheduledPlan? plan;
        try
        {
            plan = await _store.FindAsync(planId);
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Confirmed run of scheduled plan {PlanId} could not read the plan file.",
                planId);
            return;
        }

        if (plan is null)
        {
            _logger.LogWarning(
                "Confirmed run of scheduled plan {PlanId} was skipped: the plan no longer exists.",
                planId);
            return;
        }

        _runningTasks.Add(RunClaimedAsync(plan, "scheduled"));
        _runningTasks.RemoveAll(task => task.IsCompleted);
    }

    private async Task ReconcileInputFilesAsync()
    {
        try
        {
            await _store.ReconcileFilesAsync();
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Scheduled plan input files could not be reconciled on activation.");
        }
    }

    private async Task OnTickAsync(CancellationToken cancellationToken)
    {
        try
        {
            await EvaluateDueAsync("tick");
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Scheduled plan tick failed.");
        }
    }

    private async Task EvaluateDueAsync(string reason)
    {
        var now = _timeProvider.GetUtcNow();

        IReadOnlyList<ClaimedRun> claimedRuns;
        try
        {
            // If claiming fails, the quota step is skipped as well, so this evaluation starts
            // nothing.
            claimedRuns = await _store.ClaimDueAsync(now);
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Scheduled plan evaluation ({Reason}) could not read the plan file.",
                reason);
            return;
        }

        foreach (var claimedRun in claimedRuns)
        {
            _runningTasks.Add(RunClaimedAsync(claimedRun.Plan, "scheduled"));
        }

        try
        {
            // Quota claims use the monitor's latest usage snapshot and the same timestamp as the
            // due claim. A failure here does not undo the due runs already started above.
            var quotaResult = await _store.ClaimQuotaTriggeredAsync(_tokenMonitorUsageMonitor.Latest, now);
            foreach (var claimedRun in quotaResult.Runs)
            {
                _runningTasks.Add(RunClaimedAsync(claimedRun.Plan, "scheduled", claimedRun.ConfirmationSkippedReason));
            }

            // Notification runs only after quota claiming succeeds. Failures are caught per
            // project, so one failing project does not block the rest.
            await NotifyChangedProjectsAsync(quotaResult.ChangedProjectIds, reason);
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Scheduled plan quota evaluation ({Reason}) failed.",
                reason);
        }

        // Runs that finished before this point are dropped here, after both claim steps.
        _runningTasks.RemoveAll(task => task.IsCompleted);
    }

    private async Task NotifyChangedProjectsAsync(IReadOnlySet<Guid> projectIds, string reason)
    {
        foreach (var projectId in projectIds)
        {
            try
            {
                await _changeNotifier.NotifyScheduledPlansChangedAsync(projectId);
            }
            catch (Exception exception)
            {
                _logger.LogWarning(
                    exception,
                    "Scheduled plan change notification ({Reason}) for project {ProjectId} failed.",
                    reason,
                    projectId);
            }
        }
    }

    private async Task RunClaimedAsync(ScheduledPlan plan, string trigger, string? confirmationSkippedReason = null)
    {
        try
        {
            // Passing CancellationToken.None means deactivation does not cancel the run, and
            // OnDeactivateAsync waits for it instead.
            await _runner.RunAsync(plan, trigger, CancellationToken.None, confirmationSkippedReason);
            // A null skip reason marks a normal start. A non-null reason, set only on quota
            // claims, marks a start without manual confirmation.
            if (confirmationSkippedReason is null)
            {
                _logger.LogInformation(
                    "Scheduled plan {PlanId} ({Trigger}) started a session.",
                    plan.Id,
                    trigger);
                return;
            }

            _logger.LogInformation(
                "Scheduled plan {PlanId} ({Trigger}) started a session without manual confirmation ({Reason}).",
                plan.Id,
                trigger,
                confirmationSkippedReason);
        }
        catch (Exception exception)
        {
            // Exceptions are logged and swallowed, so the stored task completes normally and a
            // failed run cannot fault Task.WhenAll during deactivation.
            _logger.LogError(
                exception,
                "Scheduled plan {PlanId} ({Trigger}) did not create a session and is not retried.",
                plan.Id,
                trigger);
        }
    }
}
