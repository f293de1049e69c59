/*
 * Immutable snapshot of one project's repository watch state, as returned by
 * ProjectGitWatchStatusStore.Get.
 */
namespace CalsaBex.Orleans;

public sealed record ProjectGitWatchStatus(
    IReadOnlyList<string> MonitoredRepositories,
    DateTime? LastScanAtUtc,
    DateTime? NextScanAtUtc,
    int RepositoryCount,
    bool IsRunning,
    int MaxMonitoredRepositories,
    bool GitAutoRefreshEnabled = true);
