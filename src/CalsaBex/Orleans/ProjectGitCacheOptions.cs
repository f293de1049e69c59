/*
 * Holds the limits and intervals of the per-project git snapshot cache, with a default for each
 * setting and SectionName as its configuration section name. Normalize pulls some of these values
 * back into range. Settings it does not touch, such as FreshnessWindow and
 * MaxConcurrentRepositoryRefreshes, keep whatever value was supplied.
 */
namespace CalsaBex.Orleans;

internal sealed class ProjectGitCacheOptions
{
    public const string SectionName = "Orleans:ProjectGit";

    public bool UseInProcessGit { get; set; }

    /// <summary>
    /// Normalize settings that must remain bounded even when configuration supplies an
    /// invalid value.
    /// </summary>
    public void Normalize()
    {
        // At least one repository is monitored, so zero or a negative count becomes 1.
        MaxMonitoredRepositories = Math.Max(1, MaxMonitoredRepositories);
        // A negative cooldown and a negative stability threshold become zero, and zero itself is
        // allowed for both.
        RepositoryWatchSetCooldown = RepositoryWatchSetCooldown < TimeSpan.Zero
            ? TimeSpan.Zero
            : RepositoryWatchSetCooldown;
        RepositoryWatchSetStabilityThreshold = RepositoryWatchSetStabilityThreshold < TimeSpan.Zero
            ? TimeSpan.Zero
            : RepositoryWatchSetStabilityThreshold;
        // Unlike the two settings above, zero is rejected here as well: any interval that is zero
        // or negative becomes 30 seconds.
        RepositoryWatchScanInterval = RepositoryWatchScanInterval <= TimeSpan.Zero
            ? TimeSpan.FromSeconds(30)
            : RepositoryWatchScanInterval;
        // The debounce window has a 10-second floor and no ceiling, so 3 seconds becomes 10 and 2
        // minutes stays as it is.
        WatcherDebounceWindow = WatcherDebounceWindow < TimeSpan.FromSeconds(10)
            ? TimeSpan.FromSeconds(10)
            : WatcherDebounceWindow;
        // For example, 1024 becomes 4096 and 131072 becomes 65536.
        WatcherBufferSize = Math.Clamp(WatcherBufferSize, 4096, 65536);
        // The heartbeat is held between 30 and 60 seconds, so 10 seconds becomes 30 and 90 seconds
        // becomes 60.
        HeartbeatInterval = HeartbeatInterval < TimeSpan.FromSeconds(30)
            ? TimeSpan.FromSeconds(30)
            : HeartbeatInterval > TimeSpan.FromSeconds(60)
                ? TimeSpan.FromSeconds(60)
                : HeartbeatInterval;
    }

    public TimeSpan FreshnessWindow { get; set; } = TimeSpan.FromMinutes(1);

    public int MaxConcurrentRepositoryRefreshes { get; set; } = 2;

    public int MaxMonitoredRepositories { get; set; } = 15;

    public bool UseBoundedRepositoryWatchSet { get; set; } = true;

    public TimeSpan RepositoryWatchSetCooldown { get; set; } = TimeSpan.FromSeconds(30);

    public TimeSpan RepositoryWatchSetStabilityThreshold { get; set; } = TimeSpan.FromSeconds(5);

    public TimeSpan RepositoryWatchScanInterval { get; set; } = TimeSpan.FromSeconds(30);

    public TimeSpan BackgroundPollingInterval { get; set; } = TimeSpan.FromSeconds(30);

    public TimeSpan WatcherDebounceWindow { get; set; } = TimeSpan.FromSeconds(10);

    public TimeSpan MetadataSuppressionWindow { get; set; } = TimeSpan.FromMilliseconds(500);

    public int WatcherBufferSize { get; set; } = 65536;

    public TimeSpan HeartbeatInterval { get; set; } = TimeSpan.FromSeconds(30);

    public bool BroadcastSnapshotUpdates { get; set; } = true;
}
