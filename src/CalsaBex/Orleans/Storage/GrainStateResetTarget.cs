/*
 * Resets every persisted grain whose type is on an allow-list by activating it and calling its
 * reset endpoint. It lists stored grains from the SQLite-backed default grain storage and resolves
 * proxies through the grain factory. Grain types outside the allow-list are only recorded as
 * skipped. The result is Failed if any reset threw, otherwise Skipped if any type was unsupported,
 * otherwise Succeeded. Every outcome carries the number of successful resets.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans.Storage;

/// <summary>
/// <see cref="ISystemResetTarget"/> that wipes every grain state record by walking
/// the persisted grain index and calling each grain's
/// <see cref="IResettableGrain.ResetStateAsync"/> endpoint. Concurrency is bounded
/// at <see cref="MaxConcurrency"/> so a large number of persisted grains does not
/// saturate the Orleans grain dispatch path.
///
/// Per-grain failures are aggregated and surface as a
/// <see cref="SystemResetTargetStatus.Failed"/> outcome after the walk completes.
/// </summary>
internal sealed class GrainStateResetTarget : ISystemResetTarget
{
    internal const int MaxConcurrency = 8;

    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<GrainStateResetTarget> _logger;

    public GrainStateResetTarget(
        IServiceProvider serviceProvider,
        ILogger<GrainStateResetTarget> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public string Name => "grain-state";

    public SystemResetTargetKind Kind => SystemResetTargetKind.Grain;

    public async Task<SystemResetTargetOutcome> ResetAsync(CancellationToken cancellationToken)
    {
        // Throws if the "Default" keyed grain storage is not a SqliteGrainStorage.
        var storage = (SqliteGrainStorage)_serviceProvider.GetRequiredKeyedService<global::Orleans.Storage.IGrainStorage>("Default");

        var persistedGrains = await storage.EnumeratePersistedGrainsAsync(cancellationToken);

        var grainFactory = _serviceProvider.GetRequiredService<global::Orleans.IGrainFactory>();

        var failures = new List<string>();
        var skippedTypes = new HashSet<string>(StringComparer.Ordinal);
        int resetCount = 0;
        // Limits in-flight grain calls; the semaphore is released in the finally block after each
        // reset attempt.
        var semaphore = new SemaphoreSlim(MaxConcurrency);

        await Task.WhenAll(persistedGrains.Select(async key =>
        {
            // Unsupported grains return before waiting on the semaphore, so they never occupy a
            // concurrency slot.
            if (!ResettableGrainTypes.IsSupported(key.GrainType))
            {
                lock (skippedTypes) skippedTypes.Add(key.GrainType);
                return;
            }

            // Cancellation throws here, before the try, so no release runs for a slot that was
            // never taken, and the exception propagates out of Task.WhenAll.
            await semaphore.WaitAsync(cancellationToken);
            try
            {
                var proxy = grainFactory.GetGrain<IResettableGrain>(key.GrainId);
                await proxy.ResetStateAsync();
                // Interlocked is needed because up to MaxConcurrency tasks finish concurrently.
                Interlocked.Increment(ref resetCount);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to reset grain {GrainType}/{GrainId}", key.GrainType, key.GrainId);
                // Only the type is recorded, so failures are counted per type rather than per
                // grain.
                lock (failures) failures.Add(key.GrainType);
            }
            finally
            {
                semaphore.Release();
            }
        }));

        // Failures take priority: two failed resets plus one unsupported type still yield Failed,
        // and the skipped types are not reported.
        if (failures.Count > 0)
        {
            // For failures [session, session, user-points], this produces "session=2,
            // user-points=1".
            var failureSummary = failures
                .GroupBy(type => type, StringComparer.Ordinal)
                .OrderBy(group => group.Key, StringComparer.Ordinal)
                .Select(group => $"{group.Key}={group.Count()}");

            return new SystemResetTargetOutcome(
                SystemResetTargetStatus.Failed,
                resetCount,
                "Failed grain resets by type: " + string.Join(", ", failureSummary));
        }

        if (skippedTypes.Count > 0)
        {
            return new SystemResetTargetOutcome(
                SystemResetTargetStatus.Skipped,
                resetCount,
                "Grain types without reset support: " + string.Join(", ", skippedTypes.OrderBy(t => t, StringComparer.Ordinal)));
        }

        return new SystemResetTargetOutcome(SystemResetTargetStatus.Succeeded, resetCount, "Grain state reset");
    }
}

/// <summary>
/// Matching is exact and case-sensitive against the grain type string taken from the storage index.
/// </summary>
internal static class ResettableGrainTypes
{
    private static readonly HashSet<string> SupportedNames = new(StringComparer.Ordinal)
    {
        "achievement-report-archive",
        "daily-achievement",
        "global-achievement",
        "global-counter",
        "quavazo",
        "hero-scenario-config",
        "proposal-description",
        "recent-changed-repo",
        "model-catalog",
        "session",
        "session-manager",
        "system-config",
        "trusted-skill-provider",
        "user-points",
    };

    public static bool IsSupported(string grainType) => SupportedNames.Contains(grainType);
}
