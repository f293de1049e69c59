using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Reports API controller
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class ReportsController : AbpControllerBase
{
    /// <summary>
    /// No null checks here, unlike PromptsController; this relies on dependency injection always
    /// supplying both services.
    /// </summary>
    private readonly IHeroBattleReportService _heroBattleReportService;
    private readonly ILogger<ReportsController> _logger;

    public ReportsController(
        IHeroBattleReportService heroBattleReportService,
        ILogger<ReportsController> logger)
    {
        _heroBattleReportService = heroBattleReportService;
        _logger = logger;
    }

    /// <summary>
    /// GET /api/reports/hero-battle
    /// Gets the hero battle report for a specified date (defaults to yesterday, consistent with daily push & manual trigger).
    /// </summary>
    /// <param name="date">Optional date in ISO format (YYYY-MM-DD). If not provided, uses yesterday.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Hero battle report data</returns>
    [HttpGet("hero-battle")]
    [ProducesResponseType(typeof(HeroBattleReportDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<IActionResult> GetHeroBattleReport(
        [FromQuery] string? date = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            DateTime reportDate;

            // An empty or whitespace date means yesterday in UTC, for example 2026-03-08 when the
            // request arrives on 2026-03-09.
            if (string.IsNullOrWhiteSpace(date))
            {
                // Default to yesterday for consistency with daily push and manual trigger
                reportDate = DateTime.UtcNow.Date.AddDays(-1);
            }
            else if (!DateTime.TryParseExact(date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out reportDate))
            {
                // Only the exact yyyy-MM-dd form is accepted. AssumeUniversal together with
                // AdjustToUniversal gives a UTC midnight DateTime, matching the default branch.
                return BadRequest(new ErrorDto
                {
                    Error = $"Invalid date format: {date}. Use ISO format like '2026-03-09'."
                });
            }

            var report = await _heroBattleReportService.GetDailyHeroBattleReportAsync(reportDate, cancellationToken);
            return Ok(report);
        }
        catch (Exception ex)
        {
            // The raw query string is logged, so unparsed input still shows up in the log.
            _logger.LogError(ex, "Failed to get hero battle report for date {Date}", date);
            return StatusCode(500, new ErrorDto
            {
                Error = "Failed to get hero battle report"
            });
        }
    }
}
