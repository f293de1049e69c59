/*
 * Serves one HTTP endpoint that validates a timeline query and passes it to the historical
 * timeline application service, and a second endpoint that returns sample timelines from the same
 * service. Validation checks the entity type, then the date range, then the page size, and the
 * first check that fails returns a 400 body with a machine-readable code. Service failures are
 * logged and turned into a 500 body instead of being rethrown.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[Route("api/history/timeline")]
[AutoConstructor]
public sealed partial class HistoricalTimelineController : AbpControllerBase
{
    private const string InvalidEntityTypeCode = "CalsaBex.HistoricalTimeline.InvalidEntityType";
    private const string InvalidRangeCode = "CalsaBex.HistoricalTimeline.InvalidRange";
    private const string InvalidPageSizeCode = "CalsaBex.HistoricalTimeline.InvalidPageSize";

    private readonly IHistoricalTimelineAppService _historicalTimelineAppService;
    private readonly ILogger<HistoricalTimelineController> _logger;

    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(HistoricalTimelineQueryResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<HistoricalTimelineQueryResponseDto>> GetAsync([FromQuery] HistoricalTimelineQueryRequestDto input)
    {
        // A null or blank entity type skips this check; otherwise the trimmed value is tested,
        // while the untrimmed value is echoed back in the error.
        if (!string.IsNullOrWhiteSpace(input.EntityType) &&
            !HistoricalTimelineEntityTypes.IsSupported(input.EntityType.Trim()))
        {
            return BadRequest(new
            {
                code = InvalidEntityTypeCode,
                value = input.EntityType,
                supported = new[] { "project", "session", "proposal", "agent" }
            });
        }

        // The range is checked only when both bounds are given, and equal bounds pass, so
        // open-ended and single-instant ranges are accepted.
        if (input.RangeStartUtc.HasValue && input.RangeEndUtc.HasValue && input.RangeEndUtc.Value < input.RangeStartUtc.Value)
        {
            return BadRequest(new
            {
                code = InvalidRangeCode,
                rangeStartUtc = input.RangeStartUtc,
                rangeEndUtc = input.RangeEndUtc
            });
        }

        // Accepts 1 through 200 inclusive, so 0 and 201 are rejected and 200 passes.
        if (input.PageSize <= 0 || input.PageSize > 200)
        {
            return BadRequest(new
            {
                code = InvalidPageSizeCode,
                pageSize = input.PageSize,
                min = 1,
                max = 200
            });
        }

        try
        {
            var response = await _historicalTimelineAppService.GetTimelineAsync(input);
            return Ok(response);
        }
        catch (Exception ex)
        {
            // Every exception from the service ends here, whatever its type; the response repeats
            // the identifying query fields so the caller can match the failure to its request.
            _logger.LogError(ex, "Failed to query historical timeline");
            return StatusCode(StatusCodes.Status500InternalServerError, new
            {
                code = "CalsaBex.HistoricalTimeline.QueryFailed",
                entityType = input.EntityType,
                entityId = input.EntityId,
                projectId = input.ProjectId,
                sessionId = input.SessionId
            });
        }
    }

    [HttpGet("samples")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(HistoricalTimelineSamplesResponseDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<HistoricalTimelineSamplesResponseDto>> GetSamplesAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The request token is passed on, and a cancellation exception is caught below like
            // any other error and reported as a 500.
            var response = await _historicalTimelineAppService.GetTimelineSamplesAsync(cancellationToken);
            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to query historical timeline samples");
            return StatusCode(StatusCodes.Status500InternalServerError, new
            {
                code = "CalsaBex.HistoricalTimeline.SamplesQueryFailed"
            });
        }
    }
}
