/*
 * Serves GET api/DataAggregation, which returns aggregated project and repository data from the
 * aggregation app service. When a git monitoring policy is registered it is initialized first, and
 * a failure there returns 503. If the caller's gitAutoRefreshEnabled flag disagrees with the
 * policy, the reply is a 409 carrying the policy's actual value. Otherwise the request is passed
 * on with its forceRefresh flag.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public sealed class DataAggregationController : AbpControllerBase
{
    private readonly IDataAggregationAppService _dataAggregationAppService;
    /// <summary>
    /// Optional: the constructor defaults it to null, and every policy check is skipped when no
    /// policy is supplied.
    /// </summary>
    private readonly IProjectGitMonitoringPolicy? _projectGitMonitoringPolicy;

    public DataAggregationController(
        IDataAggregationAppService dataAggregationAppService,
        IProjectGitMonitoringPolicy? projectGitMonitoringPolicy = null)
    {
        _dataAggregationAppService = dataAggregationAppService;
        _projectGitMonitoringPolicy = projectGitMonitoringPolicy;
    }

    /// <summary>
    /// Gets aggregated data including projects and repositories.
    /// </summary>
    /// <param name="forceRefresh">When true, requests freshly loaded data.</param>
    [HttpGet]
    [SwaggerOperation(
        Summary = "Get aggregated data",
        Description = "Retrieves hierarchical data including projects and repositories."
    )]
    [SwaggerResponse(200, "Returns aggregated data successfully", typeof(DataAggregationResponseDto))]
    [SwaggerResponse(400, "Depth parameter is no longer supported", typeof(ErrorResponse))]
    [Produces("application/json")]
    public async Task<ActionResult<DataAggregationResponseDto>> GetAggregatedData(
        [FromQuery] bool forceRefresh = false,
        [FromQuery] bool? gitAutoRefreshEnabled = null,
        CancellationToken cancellationToken = default)
    {
        if (_projectGitMonitoringPolicy is not null)
        {
            try
            {
                await _projectGitMonitoringPolicy.EnsureInitializedAsync(cancellationToken);
            }
            catch (Exception)
            {
                // The exception is discarded and the client gets a fixed code and message with
                // status 503.
                return StatusCode(
                    StatusCodes.Status503ServiceUnavailable,
                    new
                    {
                        code = "GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED",
                        message = "Git monitoring settings could not be loaded."
                    });
            }

            // A missing flag skips this comparison. A caller sending true while the policy is
            // disabled gets 409 with false so it can adopt the server's setting.
            if (gitAutoRefreshEnabled.HasValue && gitAutoRefreshEnabled.Value != _projectGitMonitoringPolicy.IsEnabled)
            {
                return Conflict(
                    new
                    {
                        code = "GIT_MONITORING_SETTINGS_CONFLICT",
                        gitAutoRefreshEnabled = _projectGitMonitoringPolicy.IsEnabled
                    });
            }
        }

        // Only forceRefresh reaches the service; gitAutoRefreshEnabled is used solely for the
        // consistency check above.
        var result = await _dataAggregationAppService.GetAggregatedDataAsync(forceRefresh);
        return Ok(result);
    }
}
