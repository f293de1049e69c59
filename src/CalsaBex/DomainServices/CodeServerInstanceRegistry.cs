using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.DomainServices;

/// <summary>
/// Keeps the managed child <c>code-server</c> instances: one per launch target and host, each
/// expiring after the idle TTL, at most MaxInstances at a time.
/// </summary>
public sealed class CodeServerInstanceRegistry(
    ICodeServerInstanceProcessHost processHost,
    IOptions<VsCodeServerOptions> options,
    TimeProvider timeProvider,
    ILogger<CodeServerInstanceRegistry> logger)
{
    private const string ManagedOwnership = "ManagedInstance";

    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Dictionary<string, CodeServerInstanceEntry> _entries = new(StringComparer.Ordinal);

    private VsCodeServerManagedInstancesOptions Managed => options.Value.ManagedInstances;

    public bool ManagedEnabled => Managed.Enabled;

    public int IdleTtlSeconds => Managed.IdleTtlMinutes * 60;

    public TimeSpan SweepInterval => TimeSpan.FromSeconds(Managed.SweepIntervalSeconds);

    /// <summary>
    /// The id of an endpoint this program does not own, derived from its host and port so that
    /// the same endpoint always gets the same id.
    /// </summary>
    public static string BuildObservedInstanceId(string host, int port)
        => $"observed:{host.Trim().ToLowerInvariant()}:{port}";

    /// <summary>
    /// Returns the running instance for the target and host, extending its expiry, or starts a new
    /// one; when the cap is reached the least recently active instance is stopped first.
    /// </summary>
    public async Task<CodeServerInstanceEntry> EnsureManagedInstanceAsync(
        CodeServerLaunchTarget target,
        string host,
        string authMode,
        string? connectionToken,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentException.ThrowIfNullOrWhiteSpace(host);

        await _gate.WaitAsync(cancellationToken);
        try
        {
            ReapExited();
            var now = timeProvider.GetUtcNow();
            var existing = _entries.Values.FirstOrDefault(entry =>
                entry.Status == "running"
                && string.Equals(entry.Host, host, StringComparison.OrdinalIgnoreCase)
                && string.Equals(entry.Target.Kind, target.Kind, StringComparison.Ordinal)
                && string.Equals(entry.Target.Path, target.Path, StringComparison.Ordinal));
            if (existing is not null)
            {
                Touch(existing, now);
                return existing;
            }

            while (_entries.Values.Count(entry => entry.Status is "running" or "stopping") >= Managed.MaxInstances)
            {
                if (!await EvictLeastRecentlyActiveAsync(cancellationToken))
                {
                    break;
                }
            }

            var instanceId = $"managed-{Guid.NewGuid():N}";
            var port = await processHost.StartAsync(
                new CodeServerStartRequest(instanceId, host, authMode, connectionToken ?? string.Empty),
                cancellationToken);
            now = timeProvider.GetUtcNow();
            var created = new CodeServerInstanceEntry
            {
                InstanceId = instanceId,
                Target = target,
                Host = host,
                Port = port,
                StartedAtUtc = now,
                LastActivityAtUtc = now,
                ExpiresAtUtc = now.AddSeconds(IdleTtlSeconds)
            };
            _entries[instanceId] = created;
            logger.LogInformation(
                "Registered managed Code Server instance {InstanceId} for {TargetKind} target; expires at {ExpiresAtUtc}.",
                instanceId,
                target.Kind,
                created.ExpiresAtUtc);
            return created;
        }
        finally
        {
            _gate.Release();
        }
    }

    public IReadOnlyList<CodeServerInstanceSnapshot> ListManagedSnapshots()
    {
        _gate.Wait();
        try
        {
            ReapExited();
            return _entries.Values
                .OrderBy(entry => entry.StartedAtUtc)
                .Select(entry => new CodeServerInstanceSnapshot(
                    entry.InstanceId,
                    ManagedOwnership,
                    entry.Status,
                    entry.Target,
                    entry.Host,
                    entry.Port,
                    entry.StartedAtUtc,
                    entry.LastActivityAtUtc,
                    entry.ExpiresAtUtc))
                .ToList();
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Ids of the instances whose idle TTL has passed at the current time.
    /// </summary>
    public IReadOnlyList<string> GetExpiredInstanceIds()
    {
        var now = timeProvider.GetUtcNow();
        _gate.Wait();
        try
        {
            ReapExited();
            return _entries.Values
                .Where(entry => entry.Status == "running" && entry.ExpiresAtUtc <= now)
                .Select(entry => entry.InstanceId)
                .ToList();
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Stops an instance whose idle TTL has passed. A heartbeat newer than the recorded activity
    /// extends the expiry instead, so an editor still in use is kept.
    /// </summary>
    public async Task StopExpiredAsync(string instanceId, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            if (!_entries.TryGetValue(instanceId, out var entry) || entry.Status != "running")
            {
                return;
            }

            var heartbeat = await processHost.ReadLastHeartbeatAsync(instanceId, cancellationToken);
            if (heartbeat > entry.LastActivityAtUtc)
            {
                entry.LastActivityAtUtc = heartbeat.Value;
                entry.ExpiresAtUtc = heartbeat.Value.AddSeconds(IdleTtlSeconds);
            }

            if (entry.ExpiresAtUtc > timeProvider.GetUtcNow())
            {
                return;
            }

            logger.LogInformation("Managed Code Server instance {InstanceId} reached its idle TTL; stopping it.", instanceId);
            await StopEntryAsync(entry, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<CodeServerShutdownOutcome> ShutdownManagedAsync(string instanceId, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            if (!_entries.TryGetValue(instanceId, out var entry))
            {
                return CodeServerShutdownOutcome.NotFound;
            }

            if (entry.Status is "stopping" or "stopped")
            {
                return CodeServerShutdownOutcome.AlreadyStopped;
            }

            return await StopEntryAsync(entry, cancellationToken)
                ? CodeServerShutdownOutcome.Stopped
                : CodeServerShutdownOutcome.AlreadyStopped;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Stops every managed instance, for example when the host shuts down.
    /// </summary>
    public async Task StopAllAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            foreach (var entry in _entries.Values.ToList())
            {
                await StopEntryAsync(entry, cancellationToken);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    private void Touch(CodeServerInstanceEntry entry, DateTimeOffset now)
    {
        entry.LastActivityAtUtc = now;
        entry.ExpiresAtUtc = now.AddSeconds(IdleTtlSeconds);
    }

    /// <summary>
    /// Drops running entries whose process has exited on its own. Caller holds the gate.
    /// </summary>
    private void ReapExited()
    {
        foreach (var entry in _entries.Values.Where(entry => entry.Status == "running").ToList())
        {
            if (!processHost.HasExited(entry.InstanceId))
            {
                continue;
            }

            logger.LogInformation("Managed Code Server instance {InstanceId} exited; removing it.", entry.InstanceId);
            _entries.Remove(entry.InstanceId);
        }
    }

    /// <summary>
    /// Stops the running instance with the oldest activity. Caller holds the gate.
    /// </summary>
    private async Task<bool> EvictLeastRecentlyActiveAsync(CancellationToken cancellationToken)
    {
        var victim = _entries.Values
            .Where(entry => entry.Status is "running" or "failed")
            .OrderBy(entry => entry.LastActivityAtUtc)
            .FirstOrDefault();
        if (victim is null)
        {
            return false;
        }

        logger.LogInformation("Managed Code Server cap reached; stopping least recently active instance {InstanceId}.", victim.InstanceId);
        await StopEntryAsync(victim, cancellationToken);
        // A failed stop still frees the slot in the registry's count, so the loop cannot spin.
        _entries.Remove(victim.InstanceId);
        return true;
    }

    /// <summary>
    /// Returns true when the process was stopped and the entry removed; a failed stop leaves the
    /// entry marked failed. Caller holds the gate.
    /// </summary>
    private async Task<bool> StopEntryAsync(CodeServerInstanceEntry entry, CancellationToken cancellationToken)
    {
        entry.Status = "stopping";
        try
        {
            await processHost.StopAsync(entry.InstanceId, cancellationToken);
            entry.Status = "stopped";
            entry.StoppedAtUtc = timeProvider.GetUtcNow();
            _entries.Remove(entry.InstanceId);
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger.LogWarning(exception, "Failed to stop managed Code Server instance {InstanceId}.", entry.InstanceId);
            entry.Status = "failed";
            return false;
        }
    }
}
