/*
 * Serves a project's git watch status over HTTP. It first awaits the monitoring settings'
 * initialization, then asks the status store for that project's status, passing in the settings'
 * repository limit and enabled flag.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Orleans;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/project-git")]
public sealed class ProjectGitWatchController : ControllerBase
{
    private readonly ProjectGitMonitoringSettings _monitoringSettings;
    private readonly ProjectGitWatchStatusStore _statusStore;

    public ProjectGitWatchController(
        ProjectGitMonitoringSettings monitoringSettings,
        ProjectGitWatchStatusStore statusStore)
    {
        _monitoringSettings = monitoringSettings;
        _statusStore = statusStore;
    }

    [HttpGet("watch-status/{projectId:guid}")]
    public async Task<ActionResult<ProjectGitWatchStatus>> GetStatus(Guid projectId, CancellationToken cancellationToken)
    {
        try
        {
            // This is awaited before the limit and flag are read. Any exception from here or from
            // the store, including cancellation, lands in the catch and becomes a 503 with a fixed
            // error code.
            await _monitoringSettings.EnsureInitializedAsync(cancellationToken);

            return Ok(_statusStore.Get(
                projectId,
                _monitoringSettings.MaxMonitoredRepositories,
                _monitoringSettings.IsEnabled));
        }
        catch (Exception)
        {
            return StatusCode(
                StatusCodes.Status503ServiceUnavailable,
                new
                {
                    errorCode = "GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED",
                    error = "Git monitoring settings could not be loaded."
                });
        }
    }
}
