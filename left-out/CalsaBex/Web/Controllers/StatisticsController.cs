using System.Collections.Concurrent;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts;
using CalsaBex.Web.Configuration;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Reports error response
/// </summary>
public class ReportsErrorDto
{
    /// <summary>
    /// Error message
    /// </summary>
    public string Error { get; set; } = string.Empty;
}

/// <summary>
/// API controller for reports and analytics
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class StatisticsController : AbpControllerBase
{
    private readonly IUsageStatisticsService _statisticsService;
    private readonly ILogger<StatisticsController> _logger;

    public StatisticsController(
        IUsageStatisticsService statisticsService,
        ILogger<StatisticsController> logger)
    {
        _statisticsService = statisticsService;
        _logger = logger;
    }

    /// <summary>
    /// Gets today's statistics
    /// </summary>
    /// <returns>Today's session statistics</returns>
    /// <response code="200">Returns today's statistics</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("today")]
    [ProducesResponseType(typeof(Application.Contracts.Dto.SessionStatisticsDto), 200)]
    [ProducesResponseType(typeof(Application.Contracts.Dto.ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<IActionResult> GetTodayStatistics()
    {
        try
        {
            // No dates are passed here. The service decides where today, the week and the month
            // begin and end.
            var statistics = await _statisticsService.GetTodayStatisticsAsync();
            return Ok(statistics);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get today's statistics");
            // The body carries a fixed message and the exception details go only to the log. Every
            // endpoint here follows this same pattern.
            return StatusCode(500, new Application.Contracts.Dto.ErrorDto { Error = "Failed to get today's statistics" });
        }
    }

    /// <summary>
    /// Gets statistics for a date range
    /// </summary>
    /// <param name="start">Start date (inclusive)</param>
    /// <param name="end">End date (inclusive)</param>
    /// <returns>Session statistics for the specified date range</returns>
    /// <response code="200">Returns statistics for the date range</response>
    /// <response code="400">Invalid date parameters</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("range")]
    [ProducesResponseType(typeof(Application.Contracts.Dto.SessionStatisticsDto), 200)]
    [ProducesResponseType(typeof(Application.Contracts.Dto.ErrorDto), 400)]
    [ProducesResponseType(typeof(Application.Contracts.Dto.ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<IActionResult> GetDateRangeStatistics(
        [FromQuery] DateTime start,
        [FromQuery] DateTime end)
    {
        try
        {
            // Equal values are rejected too, so a range must span at least one tick. For example,
            // start 10:00 with end 10:00 returns 400.
            if (start >= end)
            {
                // The 400 responses use the same ErrorDto shape as the 500s, so clients parse a
                // single error body.
                return BadRequest(new Application.Contracts.Dto.ErrorDto { Error = "Start date must be before end date" });
            }

            // One minute of slack lets an end set to about now pass. With UtcNow at 12:00:00, an
            // end of 12:00:59 is accepted and 12:01:01 is rejected.
            if (end > DateTime.UtcNow.AddMinutes(1))
            {
                return BadRequest(new Application.Contracts.Dto.ErrorDto { Error = "End date cannot be in the future" });
            }

            // This is reached only when start is strictly earlier than end and end is at most one
            // minute past now. Both values are passed on unchanged.
            var statistics = await _statisticsService.GetDateRangeStatisticsAsync(start, end);
            return Ok(statistics);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get date range statistics");
            return StatusCode(500, new Application.Contracts.Dto.ErrorDto { Error = "Failed to get date range statistics" });
        }
    }

    /// <summary>
    /// Gets statistics for this week (Monday-Sunday)
    /// </summary>
    /// <returns>Session statistics for this week</returns>
    /// <response code="200">Returns statistics for this week</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("week")]
    [ProducesResponseType(typeof(Application.Contracts.Dto.SessionStatisticsDto), 200)]
    [ProducesResponseType(typeof(Application.Contracts.Dto.ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<IActionResult> GetWeekStatistics()
    {
        try
        {
            var statistics = await _statisticsService.GetWeekStatisticsAsync();
            return Ok(statistics);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get week statistics");
            return StatusCode(500, new Application.Contracts.Dto.ErrorDto { Error = "Failed to get week statistics" });
        }
    }

    /// <summary>
    /// Gets statistics for this month (1st to last day)
    /// </summary>
    /// <returns>Session statistics for this month</returns>
    /// <response code="200">Returns statistics for this month</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("month")]
    [ProducesResponseType(typeof(Application.Contracts.Dto.SessionStatisticsDto), 200)]
    [ProducesResponseType(typeof(Application.Contracts.Dto.ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<IActionResult> GetMonthStatistics()
    {
        try
        {
            var statistics = await _statisticsService.GetMonthStatisticsAsync();
            return Ok(statistics);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get month statistics");
            return StatusCode(500, new Application.Contracts.Dto.ErrorDto { Error = "Failed to get month statistics" });
        }
    }
}

/// <summary>
/// Result of project path validation
/// </summary>
/// <param name="IsValid">Whether the path is valid</param>
/// <param name="ErrorMessage">Error message if path is invalid</param>
internal record ProjectPathValidationResult(bool IsValid, string? ErrorMessage = null);
