/*
 * Supplies the memory and CPU limits that agent CLI processes start with, derived from the general
 * settings in the frontend config store and kept in memory. The cache is filled in three ways: a
 * background refresh when the host starts, a blocking refresh the first time GetCurrent finds it
 * empty, and the store's Saved event, which pushes each saved snapshot in directly. A version
 * counter shared by saves and refreshes stops a slow refresh from overwriting newer saved values.
 * Read failures fail open to no limit.
 */
using TallaTia.Libs.Core.Process;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public sealed class AgentResourceLimitProvider : ICliResourceLimitProvider, IHostedService, IDisposable
{
    private readonly IFrontendConfigStore _frontendConfigStore;
    private readonly ILogger<AgentResourceLimitProvider> _logger;
    /// <summary>
    /// Wrapper that separates a loaded "no limits" result (null Limits) from nothing loaded yet
    /// (null _cached).
    /// </summary>
    private volatile CachedLimit? _cached;
    private int _version;
    private int _unreadableWarned;

    public AgentResourceLimitProvider(IFrontendConfigStore frontendConfigStore, ILogger<AgentResourceLimitProvider> logger)
    {
        _frontendConfigStore = frontendConfigStore;
        _logger = logger;
        _frontendConfigStore.Saved += OnSaved;
    }

    public CliResourceLimits? GetCurrent()
    {
        CachedLimit? cached = _cached;
        if (cached is not null)
        {
            return cached.Limits;
        }

        // Runs on the thread pool and blocks there, so a caller's synchronization context cannot
        // deadlock the await. A failed read leaves the cache empty, so the next call tries again.
        return Task.Run(() => RefreshAsync(CancellationToken.None)).GetAwaiter().GetResult();
    }

    public async Task<CliResourceLimits?> RefreshAsync(CancellationToken cancellationToken)
    {
        int version = Volatile.Read(ref _version);
        try
        {
            FrontendConfigStoreResult result = await _frontendConfigStore.GetAsync(cancellationToken);
            CliResourceLimits? limits = ToLimits(result.Snapshot);
            // Example: a refresh reads version 3, and a save bumps it to 4 before the read
            // returns. The exchange then fails and the saved limits stay cached, but this call
            // still returns its own result.
            if (Interlocked.CompareExchange(ref _version, version + 1, version) == version)
            {
                _cached = new CachedLimit(limits);
            }

            Interlocked.Exchange(ref _unreadableWarned, 0);
            return limits;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Fail open: never block agent execution on a config read failure.
            if (Interlocked.Exchange(ref _unreadableWarned, 1) == 0)
            {
                _logger.LogWarning(exception, "Failed to read the agent resource limit settings; agent CLIs start without a resource limit.");
            }

            return null;
        }
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _ = Task.Run(() => RefreshAsync(CancellationToken.None));
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _frontendConfigStore.Saved -= OnSaved;
    }

    private void OnSaved(FrontendConfigSnapshotDto snapshot)
    {
        Interlocked.Increment(ref _version);
        _cached = new CachedLimit(ToLimits(snapshot));
        Interlocked.Exchange(ref _unreadableWarned, 0);
    }

    private static CliResourceLimits? ToLimits(FrontendConfigSnapshotDto? snapshot)
    {
        FrontendConfigAgentMemoryLimitDto memory = snapshot?.GeneralSettings.AgentMemoryLimit ?? new FrontendConfigAgentMemoryLimitDto();
        FrontendConfigAgentCpuLimitDto cpu = snapshot?.GeneralSettings.AgentCpuLimit ?? new FrontendConfigAgentCpuLimitDto();
        // Example: memory enabled at 512 with CPU disabled gives (512, null). A limit of 0 or
        // below counts as off, and when both are off the result is null.
        int? memoryMegabytes = memory.Enabled && memory.LimitMegabytes > 0 ? memory.LimitMegabytes : null;
        int? cpuPercent = cpu.Enabled && cpu.LimitPercent > 0 ? cpu.LimitPercent : null;
        return memoryMegabytes is null && cpuPercent is null ? null : new CliResourceLimits(memoryMegabytes, cpuPercent);
    }

    private sealed record CachedLimit(CliResourceLimits? Limits);
}
