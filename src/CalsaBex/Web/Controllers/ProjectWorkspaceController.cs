/*
 * Requests carry a monitored-repository limit; responses return that limit plus an auto-refresh
 * flag.
 */
namespace CalsaBex.Web.Controllers;

public sealed record ProjectGitWatchStatusSettingRequest(
    int MaxMonitoredRepositories);

public sealed record ProjectGitWatchStatusSettingResponse(
    int MaxMonitoredRepositories,
    bool GitAutoRefreshEnabled);
