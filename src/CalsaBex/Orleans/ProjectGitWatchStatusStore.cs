/*
 * Keeps the latest repository watch snapshot for each project in memory, keyed by project id.
 * Update rebuilds a snapshot from a ScanJobStatus, and Get reads it back. Get also applies the
 * caller's current repository limit and auto-refresh flag instead of the stored ones. When
 * auto-refresh is off, Get hides the monitored list, the next scan time and the running flag, but
 * keeps the last scan time and the repository count. Remove drops a project, and a later Get then
 * falls back to an empty default.
 */
using System.Collections.Concurrent;

namespace CalsaBex.Orleans;

public sealed class ProjectGitWatchStatusStore
{
    /// <summary>
    /// Concurrent map, so Get, Update and Remove may run from different threads without an outer
    /// lock.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ProjectGitWatchStatus> _statuses = new();

    /// <summary>
    /// Never returns null, and never stores anything: an unknown project gets a fresh empty
    /// snapshot that is discarded after the call.
    /// </summary>
    public ProjectGitWatchStatus Get(Guid projectId, int maxMonitoredRepositories, bool gitAutoRefreshEnabled = true)
    {
        var status = _statuses.TryGetValue(projectId, out var existing)
            ? existing
            : new ProjectGitWatchStatus(
                Array.Empty<string>(),
                null,
                null,
                0,
                false,
                maxMonitoredRepositories);

        // With auto-refresh off, LastScanAtUtc and RepositoryCount from any earlier scan are still
        // reported.
        if (!gitAutoRefreshEnabled)
        {
            return status with
            {
                MonitoredRepositories = Array.Empty<string>(),
                NextScanAtUtc = null,
                IsRunning = false,
                MaxMonitoredRepositories = maxMonitoredRepositories,
                GitAutoRefreshEnabled = false,
            };
        }

        // The limit and flag always come from the arguments, so a stored disabled or stale value
        // is overridden on every read.
        return status with
        {
            MaxMonitoredRepositories = maxMonitoredRepositories,
            GitAutoRefreshEnabled = true,
        };
    }

    /// <summary>
    /// Overwrites any earlier snapshot whole; the new one always carries GitAutoRefreshEnabled =
    /// true through the record default.
    /// </summary>
    public void Update(
        Guid projectId,
        IReadOnlyList<string> monitoredRepositories,
        ScanJobStatus scanStatus,
        int maxMonitoredRepositories)
    {
        _statuses[projectId] = new ProjectGitWatchStatus(
            monitoredRepositories,
            scanStatus.LastScanAtUtc,
            scanStatus.NextScanAtUtc,
            scanStatus.RepositoryCount,
            scanStatus.IsRunning,
            maxMonitoredRepositories);
    }

    /// <summary>
    /// Removing an unknown project is a no-op.
    /// </summary>
    public void Remove(Guid projectId) => _statuses.TryRemove(projectId, out _);
}
