using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// API controller for AI-powered project summary generation and lookup.
/// </summary>
[ApiController]
[Route("api/projects")]
[AutoConstructor]
public partial class ProjectSummaryController : Volo.Abp.AspNetCore.Mvc.AbpControllerBase
{
    private readonly ProjectSummaryAppService _projectSummaryAppService;
    private readonly ILogger<ProjectSummaryController> _logger;

    /// <summary>
    /// Generates an AI-powered summary for an existing project using its source URL.
    /// </summary>
    /// <param name="id">The project ID.</param>
    /// <param name="request">Request containing optional feedback for regeneration.</param>
    /// <returns>The generated summary response with 202 status.</returns>
    [HttpPost("{id:guid}/summary")]
    [ProducesResponseType(typeof(GenerateProjectSummaryResponseDto), StatusCodes.Status202Accepted)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    public async Task<ActionResult<GenerateProjectSummaryResponseDto>> GenerateSummary(Guid id, [FromBody] GenerateProjectSummaryRequestDto request)
    {
        // Errors are mapped to replies here rather than left to propagate, so clients always get
        // an ErrorDto body.
        try
        {
            // The reply is 202 Accepted, as the route declares, rather than 200.
            var response = await _projectSummaryAppService.GenerateSummaryAsync(id, request);
            return Accepted(response);
        }
        catch (Volo.Abp.UserFriendlyException ex)
        {
            _logger.LogWarning(ex, "Failed to generate summary for project {ProjectId}: {Message}", id, ex.Message);
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to generate summary for project {ProjectId}", id);
            return StatusCode(StatusCodes.Status500InternalServerError, new ErrorDto { Error = "Failed to generate summary. Please try again." });
        }
    }
}
