/*
 * Reports a project's git watch status. It makes sure the monitoring settings are loaded, then
 * reads the status store with the current repository limit and enabled flag.
 */
using CalsaBex.Orleans;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class GitWatchGrpcHelper
{
    private readonly ProjectGitMonitoringSettings _monitoringSettings;
    private readonly ProjectGitWatchStatusStore _statusStore;

    public GitWatchGrpcHelper(
        ProjectGitMonitoringSettings monitoringSettings,
        ProjectGitWatchStatusStore statusStore)
    {
        _monitoringSettings = monitoringSettings;
        _statusStore = statusStore;
    }

    public async Task<CalsaBex.Orleans.ProjectGitWatchStatus> GetStatusAsync(Guid projectId, CancellationToken ct)
    {
        try
        {
            // Initialization is awaited on every call before the settings are read. The catch also
            // wraps failures from the store lookup, so any error other than cancellation surfaces
            // as GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED.
            await _monitoringSettings.EnsureInitializedAsync(ct);
            return _statusStore.Get(projectId, _monitoringSettings.MaxMonitoredRepositories,
                _monitoringSettings.IsEnabled);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new BusinessException("GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED",
                "Git monitoring settings could not be loaded.");
        }
    }
}
