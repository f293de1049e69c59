/*
 * Runs one reentrant grain per CLI id (the grain's string key) that probes that CLI's health and
 * publishes the result. Probes start from a 30-second timer, from an explicit refresh, or from a
 * snapshot read. A probe that is already running absorbs any new request. Each finished probe, or
 * the Unhealthy fallback built when it throws, gets the next version number. A copy of it is
 * stored in _latestSnapshot and the result is sent through the message service. Reads return a
 * fresh copy whose running and stale flags are worked out at read time.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans.Grains;

/// <summary>
/// Environment diagnosis timer. The grain only owns scheduling and latest immutable snapshot publication.
/// </summary>
[Reentrant]
public sealed class AgentCliHealthMonitorGrain(
    AgentCliHealthProbeService probeService,
    IMessageService messageService,
    ILogger<AgentCliHealthMonitorGrain> logger) : Grain, IAgentCliHealthMonitorGrain
{
    private AgentCliHealthProbeService probeService = probeService;
    private IMessageService messageService = messageService;
    private ILogger<AgentCliHealthMonitorGrain> logger = logger;
    private static readonly TimeSpan ProbeInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Used only when reading, e.g. a Healthy snapshot last checked 90 seconds ago is not stale,
    /// but one checked 120 seconds ago is.
    /// </summary>
    private static readonly TimeSpan StaleThreshold = TimeSpan.FromMinutes(2);
    private IGrainTimer? _timer;
    private AgentCliMonitoringChannelDto? _latestSnapshot;
    private Task? _runningProbe;

    public override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Due time equals period, so the first timer tick comes 30 seconds after activation; until
        // then the first snapshot read starts the initial probe.
        _timer ??= this.RegisterGrainTimer(
            OnProbeTimerAsync,
            ProbeInterval,
            ProbeInterval);
        return base.OnActivateAsync(cancellationToken);
    }

    public Task<AgentCliMonitoringChannelDto> GetLatestSnapshotAsync()
    {
        // Returns at once with the stored snapshot rather than waiting for the probe it may have
        // just started, so the first caller gets a pending snapshot.
        EnsureProbeStarted("bootstrap");
        return Task.FromResult(BuildReadableSnapshot());
    }

    public Task TriggerRefreshAsync(string? reason = null)
    {
        // A null or blank reason becomes "manual-refresh"; other reasons are trimmed; the call
        // returns before the probe finishes.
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
        // Calls that arrive while a probe is in flight are dropped, not queued, so a refresh
        // during a probe yields no second probe.
        if (_runningProbe is { IsCompleted: false })
        {
            return;
        }
        // The task is stored but not awaited; probe errors are handled inside
        // ProbeAndPublishAsync.
        _runningProbe = ProbeAndPublishAsync(reason);
    }

    private async Task ProbeAndPublishAsync(string reason)
    {
        var cliId = this.GetPrimaryKeyString();
        var probeStartedAtUtc = DateTime.UtcNow;
        try
        {
            // Use default cancellation token instead of Orleans grain token
            // The grain token may be cancelled during timer ticks, which would abort the probe
            var snapshot = await probeService.ProbeAsync(cliId, default);
            // Numbering starts at 1 for the first probe of an activation, and a stored version 4
            // becomes 5.
            snapshot.SnapshotVersion = (_latestSnapshot?.SnapshotVersion ?? 0) + 1;
            snapshot.ProbeStartedAtUtc = probeStartedAtUtc;
            snapshot.ProbeFinishedAtUtc = DateTime.UtcNow;
            snapshot.ProbeReason = reason;
            snapshot.IsProbeRunning = false;
            // True only on the probe that moves from Unhealthy to Healthy; the next Healthy probe
            // sets it back to false.
            snapshot.IsRecovered = _latestSnapshot?.Status == HealthStatus.Unhealthy
                                   && snapshot.Status == HealthStatus.Healthy;
            snapshot.IsStale = false;
            // The stored copy is separate from the object that is sent, so changes to the sent
            // object don't alter later reads.
            _latestSnapshot = CloneSnapshot(snapshot);
            await messageService.SendAgentCliMonitoringSnapshotUpdatedAsync(snapshot);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Agent CLI monitoring probe failed for {CliId}", cliId);
            // Keeps the last known fields when there are any, and overwrites the health fields
            // with an Unhealthy result carrying the exception message.
            var fallback = _latestSnapshot is null
                ? probeService.CreatePendingSnapshot(cliId)
                : CloneSnapshot(_latestSnapshot);
            fallback.Status = HealthStatus.Unhealthy;
            fallback.LastCheckTime = DateTime.UtcNow;
            fallback.Error = exception.Message;
            fallback.ValidationMode = "connectivity";
            fallback.IsProbeRunning = false;
            fallback.IsStale = false;
            fallback.IsRecovered = false;
            fallback.ProbeStartedAtUtc = probeStartedAtUtc;
            fallback.ProbeFinishedAtUtc = DateTime.UtcNow;
            fallback.ProbeReason = reason;
            // Failures still bump the version, so listeners see each failed probe as a new
            // snapshot.
            fallback.SnapshotVersion = (_latestSnapshot?.SnapshotVersion ?? 0) + 1;
            _latestSnapshot = CloneSnapshot(fallback);
            await messageService.SendAgentCliMonitoringSnapshotUpdatedAsync(fallback);
        }
    }

    private AgentCliMonitoringChannelDto BuildReadableSnapshot()
    {
        // Callers always get a copy, so they can't change the stored snapshot.
        var snapshot = _latestSnapshot is null
            ? probeService.CreatePendingSnapshot(this.GetPrimaryKeyString())
            : CloneSnapshot(_latestSnapshot);
        // Stored snapshots hold false after a probe, so the live flag comes from the in-flight
        // task; a true flag already on the source snapshot is kept.
        snapshot.IsProbeRunning = _runningProbe is { IsCompleted: false } || snapshot.IsProbeRunning;
        // Checking snapshots are never marked stale.
        snapshot.IsStale = snapshot.Status != HealthStatus.Checking &&
                           DateTime.UtcNow - snapshot.LastCheckTime >= StaleThreshold;
        return snapshot;
    }

    /// <summary>
    /// Copies every property by hand; a DTO property not listed here is lost both when storing and
    /// when reading.
    /// </summary>
    private static AgentCliMonitoringChannelDto CloneSnapshot(AgentCliMonitoringChannelDto snapshot)
    {
        return new AgentCliMonitoringChannelDto
        {
            CliId = snapshot.CliId,
            DisplayName = snapshot.DisplayName,
            ProviderType = snapshot.ProviderType,
            DisplayOrder = snapshot.DisplayOrder,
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
            ProbeReason = snapshot.ProbeReason
        };
    }
}
