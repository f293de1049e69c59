using TallaTia.Libs.Core.Process;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Process-wide source of the agent CLI resource limit. Subscribes to the WebConfig save event and keeps
/// the loaded limit in memory so a config change takes effect on the next agent CLI launch. A hosted
/// service warms the cache at startup. The limit is a per-CLI-process memory cap.
/// </summary>
public sealed class AgentMemoryLimitProvider : ICliResourceLimitProvider, IHostedService, IDisposable
{
    private readonly IFrontendConfigStore _frontendConfigStore;
    private readonly ILogger<AgentMemoryLimitProvider> _logger;
    /// <summary>
    /// Wrapping the limit in a record lets null mean "not loaded yet" while a loaded null limit
    /// still means "no cap".
    /// </summary>
    private volatile CachedLimit? _cached;
    private int _version;
    private int _unreadableWarned;

    public AgentMemoryLimitProvider(
        IFrontendConfigStore frontendConfigStore,
        ILogger<AgentMemoryLimitProvider> logger)
    {
        _frontendConfigStore = frontendConfigStore;
        _logger = logger;
        _frontendConfigStore.Saved += OnSaved;
    }

    /// <summary>
    /// The currently cached limit, loading it synchronously if the hosted service has not warmed the cache yet,
    /// so a launch shortly after startup never skips the limit. Returns <c>null</c> when unconfigured or unreadable.
    /// </summary>
    public CliResourceLimits? GetCurrent()
    {
        var cached = _cached;
        if (cached is not null)
        {
            return cached.Limits;
        }

        // Sync-over-async on a thread-pool task so the caller's synchronization context cannot
        // deadlock the await; the load is not cancellable and blocks until the store answers.
        return Task.Run(() => RefreshAsync(CancellationToken.None)).GetAwaiter().GetResult();
    }

    /// <inheritdoc />
    public async Task<CliResourceLimits?> RefreshAsync(CancellationToken cancellationToken)
    {
        // Version is captured before awaiting so a save arriving mid-load bumps it and makes the
        // compare-exchange below fail.
        var version = Volatile.Read(ref _version);
        try
        {
            var loaded = ToLimits((await _frontendConfigStore.GetAsync(cancellationToken)).Snapshot);
            // Another load or a save completed while we were awaiting; let it own the cache rather than
            // overwriting the projection it already built.
            if (Interlocked.CompareExchange(ref _version, version + 1, version) == version)
            {
                _cached = new CachedLimit(loaded);
            }

            // A successful read ends the unreadable episode, so the next failure warns again.
            Interlocked.Exchange(ref _unreadableWarned, 0);
            return loaded;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Warn once per unreadable-config episode rather than on every launch.
            if (Interlocked.Exchange(ref _unreadableWarned, 1) == 0)
            {
                _logger.LogWarning(
                    exception,
                    "Failed to read the agent memory limit setting; agent CLIs start without a memory limit.");
            }

            return null;
        }
    }

    /// <inheritdoc />
    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Fire-and-forget so startup is not delayed; failures are logged by RefreshAsync, and a
        // GetCurrent call before it finishes loads on its own.
        _ = Task.Run(() => RefreshAsync(CancellationToken.None), CancellationToken.None);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <inheritdoc />
    public void Dispose()
    {
        _frontendConfigStore.Saved -= OnSaved;
    }

    private void OnSaved(FrontendConfigSnapshotDto snapshot)
    {
        // Bumped before publishing so any load started before this save discards its older
        // snapshot.
        Interlocked.Increment(ref _version);
        _cached = new CachedLimit(ToLimits(snapshot));
        Interlocked.Exchange(ref _unreadableWarned, 0);
    }

    private static CliResourceLimits? ToLimits(FrontendConfigSnapshotDto? snapshot)
    {
        // A missing snapshot falls back to a default limit object, which yields null unless it is
        // enabled with a positive size.
        var limit = snapshot?.GeneralSettings.AgentMemoryLimit ?? new FrontendConfigAgentMemoryLimitDto();
        // Zero or negative megabytes count as unconfigured rather than as a cap.
        if (limit is null || !limit.Enabled || limit.LimitMegabytes <= 0)
        {
            return null;
        }

        return new CliResourceLimits(limit.LimitMegabytes);
    }

    private sealed record CachedLimit(CliResourceLimits? Limits);
}
