/*
 * Keeps the latest OmniRoute health snapshot in memory, refreshes it on a 20-second grain timer
 * and on demand, and pushes each new result through the message service. Every trigger goes
 * through EnsureProbeStarted, so only one probe loop runs at a time. A manual request that arrives
 * during a probe is queued as a single follow-up, which ProbeUntilCaughtUpAsync runs after the
 * current probe. Readers get a copy of the stored snapshot right away, with running and stale
 * flags worked out when they read it. The Reentrant attribute lets those reads interleave with a
 * probe that is awaiting.
 */
using Microsoft.Extensions.Logging;
using Orleans.Concurrency;
using Orleans.Runtime;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans.Grains;

/// <summary>
/// Maintains a cluster-local OmniRoute health snapshot with bounded-staleness background probing.
/// </summary>
[Reentrant]
public sealed class OmniRouteHealthMonitorGrain(
    IOmniRouteHealthProbe probeService,
    IMessageService messageService,
    ILogger<OmniRouteHealthMonitorGrain> logger) : Grain, IOmniRouteHealthMonitorGrain
{
    private static readonly TimeSpan ProbeInterval = TimeSpan.FromSeconds(20);
    /// <summary>
    /// A snapshot is reported stale only after it has gone this long without a new LastCheckTime,
    /// and only if it is not already Unhealthy.
    /// </summary>
    private static readonly TimeSpan StaleThreshold = TimeSpan.FromMinutes(2);
    private IGrainTimer? _timer;
    private OmniRouteHealthSnapshotDto? _latestSnapshot;
    /// <summary>
    /// Holds the active probe loop, so callers can tell whether a probe is in flight by checking
    /// IsCompleted.
    /// </summary>
    private Task? _runningProbe;
    /// <summary>
    /// Holds one pending manual reason. A later request overwrites an earlier one, so several
    /// requests made during one probe lead to a single extra run.
    /// </summary>
    private string? _followUpReason;

    public override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // The ??= keeps a second timer from being registered if activation runs again on the same
        // instance.
        _timer ??= this.RegisterGrainTimer(OnProbeTimerAsync, ProbeInterval, ProbeInterval);
        
        return base.OnActivateAsync(cancellationToken);
    }

    public Task<OmniRouteHealthSnapshotDto> GetLatestSnapshotAsync()
    {
        // A read can start a probe, so the first caller gets a placeholder while the first real
        // result is being produced.
        EnsureProbeStarted("bootstrap");
        return Task.FromResult(BuildReadableSnapshot());
    }

    public Task TriggerRefreshAsync(string? reason = null)
    {
        EnsureProbeStarted(string.IsNullOrWhiteSpace(reason) ? "manual-refresh" : reason.Trim());
        return Task.CompletedTask;
    }

    private Task OnProbeTimerAsync(CancellationToken cancellationToken)
    {
        EnsureProbeStarted("scheduled-refresh");
        return Task.CompletedTask;
    }

    private void EnsureProbeStarted(string reason)
    {
        var runningProbe = _runningProbe;
        // While a probe is running, scheduled and bootstrap triggers are dropped because that
        // probe will soon give a fresh result. Other reasons are kept so they get their own run
        // afterwards.
        if (runningProbe is { IsCompleted: false })
        {
            if (!IsBackgroundReason(reason))
            {
                _followUpReason = reason;
            }

            return;
        }

        _runningProbe = ProbeUntilCaughtUpAsync(reason);
    }

    private async Task ProbeUntilCaughtUpAsync(string reason)
    {
        var currentReason = reason;
        do
        {
            await ProbeAndPublishAsync(currentReason);
            // The follow-up is read and cleared after each probe. A request that arrives during
            // this probe therefore causes exactly one more iteration, and the loop ends once none
            // is pending.
            currentReason = _followUpReason;
            _followUpReason = null;
        }
        while (currentReason != null);
    }

    private static bool IsBackgroundReason(string reason)
    {
        return reason is "scheduled-refresh" or "bootstrap";
    }

    private async Task ProbeAndPublishAsync(string reason)
    {
        var startedAtUtc = DateTime.UtcNow;
        try
        {
            var snapshot = await probeService.ProbeAsync();
            // The version goes up by one from the stored snapshot. For example, a stored version
            // of 4 gives 5, and the first probe gets 1.
            snapshot.SnapshotVersion = (_latestSnapshot?.SnapshotVersion ?? 0) + 1;
            snapshot.ProbeStartedAtUtc = startedAtUtc;
            snapshot.ProbeFinishedAtUtc = DateTime.UtcNow;
            snapshot.ProbeReason = reason;
            snapshot.IsProbeRunning = false;
            // Recovery is only flagged on an Unhealthy to Healthy change. A Healthy to Healthy
            // result leaves it false.
            snapshot.IsRecovered = _latestSnapshot is { Status: HealthStatus.Unhealthy } && snapshot.Status == HealthStatus.Healthy;
            snapshot.IsStale = false;

            // A copy is stored so the object passed to BuildResponse below is not the one kept as
            // state.
            _latestSnapshot = CloneSnapshot(snapshot);

            // A failed publish is only logged. The snapshot has already been stored, so readers
            // still see the new result.
            try
            {
                var settings = await probeService.ReadNormalizedSettingsAsync();
                await messageService.SendOmniRouteStatusSummaryUpdatedAsync(probeService.BuildResponse(settings, snapshot));
            }
            catch (Exception publishEx)
            {
                logger.LogError(publishEx, "OmniRoute status publish failed");
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "OmniRoute monitoring probe failed");

            // If no snapshot exists yet, a pending one is built from settings. Otherwise the last
            // good data is kept and only its status, error and probe metadata are replaced.
            var settings = await probeService.ReadNormalizedSettingsAsync();
            var snapshot = _latestSnapshot is null
                ? probeService.CreatePendingSnapshot(settings)
                : CloneSnapshot(_latestSnapshot);
            snapshot.Status = HealthStatus.Unhealthy;
            snapshot.LastCheckTime = DateTime.UtcNow;
            snapshot.Error = ex.Message;
            snapshot.IsProbeRunning = false;
            snapshot.IsStale = false;
            snapshot.IsRecovered = false;
            snapshot.ProbeStartedAtUtc = startedAtUtc;
            snapshot.ProbeFinishedAtUtc = DateTime.UtcNow;
            snapshot.ProbeReason = reason;
            snapshot.SnapshotVersion = (_latestSnapshot?.SnapshotVersion ?? 0) + 1;
            _latestSnapshot = CloneSnapshot(snapshot);

            await messageService.SendOmniRouteStatusSummaryUpdatedAsync(probeService.BuildResponse(settings, snapshot));
        }
    }

    private OmniRouteHealthSnapshotDto BuildReadableSnapshot()
    {
        // Before the first probe stores anything, this returns an Unhealthy "starting" placeholder
        // that already reports a probe as running.
        var snapshot = _latestSnapshot is null
            ? new OmniRouteHealthSnapshotDto
            {
                Status = HealthStatus.Unhealthy,
                LastCheckTime = DateTime.UtcNow,
                Runtime = new OmniRouteRuntimeStatusDto { Status = "starting" },
                ModelCatalog = new OmniRouteModelCatalogStatusDto { IsStale = true },
                ValidationMode = "backend-snapshot",
                IsProbeRunning = true
            }
            : CloneSnapshot(_latestSnapshot);

        snapshot.IsProbeRunning = _runningProbe is { IsCompleted: false } || snapshot.IsProbeRunning;
        // An Unhealthy snapshot is never marked stale. A Healthy one checked 3 minutes ago is past
        // the 2-minute threshold and is marked stale.
        snapshot.IsStale = snapshot.Status != HealthStatus.Unhealthy && DateTime.UtcNow - snapshot.LastCheckTime >= StaleThreshold;
        return snapshot;
    }

    /// <summary>
    /// Copies each field onto a new object. Runtime and ModelCatalog are copied by reference, so
    /// the copy shares those objects with the source.
    /// </summary>
    private static OmniRouteHealthSnapshotDto CloneSnapshot(OmniRouteHealthSnapshotDto snapshot)
    {
        return new OmniRouteHealthSnapshotDto
        {
            Status = snapshot.Status,
            ResponseTimeMs = snapshot.ResponseTimeMs,
            LastCheckTime = snapshot.LastCheckTime,
            Error = snapshot.Error,
            Version = snapshot.Version,
            ResolvedExecutablePath = snapshot.ResolvedExecutablePath,
            ValidationMode = snapshot.ValidationMode,
            CheckedModel = snapshot.CheckedModel,
            ValidationPassed = snapshot.ValidationPassed,
            ExpectedResponse = snapshot.ExpectedResponse,
            ActualResponse = snapshot.ActualResponse,
            NormalizedResponse = snapshot.NormalizedResponse,
            IsProbeRunning = snapshot.IsProbeRunning,
            IsStale = snapshot.IsStale,
            IsRecovered = snapshot.IsRecovered,
            SnapshotVersion = snapshot.SnapshotVersion,
            ProbeStartedAtUtc = snapshot.ProbeStartedAtUtc,
            ProbeFinishedAtUtc = snapshot.ProbeFinishedAtUtc,
            ProbeReason = snapshot.ProbeReason,
            Runtime = snapshot.Runtime,
            ModelCatalog = snapshot.ModelCatalog
        };
    }
}
