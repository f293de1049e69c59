/*
 * Serves two reports. The hero battle report takes an optional yyyy-MM-dd date, defaults to the
 * day before the current local date, and passes that date to its service. The history report takes
 * an optional range key and falls back to the configured default. It validates the key against the
 * supported ranges and a configured hour cap, then passes the resolved span and key to its
 * service. Both turn service exceptions into a 500 with an ErrorDto.
 */
using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Models;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public class ReportsController : AbpControllerBase
{
    private readonly IHeroBattleReportService _heroBattleReportService;
    private readonly IQuavazoStatisticsReportService _quavazoStatisticsReportService;
    private readonly ILogger<ReportsController> _logger;
    private readonly QuavazoStatisticsOptions _quavazoStatisticsOptions;
    private readonly TimeProvider _timeProvider;

    public ReportsController(
        IHeroBattleReportService heroBattleReportService,
        IQuavazoStatisticsReportService quavazoStatisticsReportService,
        IOptions<QuavazoStatisticsOptions> quavazoStatisticsOptions,
        ILogger<ReportsController> logger,
        TimeProvider timeProvider)
    {
        _heroBattleReportService = heroBattleReportService;
        _quavazoStatisticsReportService = quavazoStatisticsReportService;
        _quavazoStatisticsOptions = quavazoStatisticsOptions.Value;
        _logger = logger;
        _timeProvider = timeProvider;
    }

    [HttpGet("hero-battle")]
    [ProducesResponseType(typeof(HeroBattleReportDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    public async Task<IActionResult> GetHeroBattleReport(
        [FromQuery] string? date = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            DateOnly targetDate;

            if (string.IsNullOrWhiteSpace(date))
            {
                // Default to yesterday using LocalDayBoundary convention
                var localDayBoundary = LocalDayBoundary.FromTimeProvider(_timeProvider);
                // The local date comes from the current UTC time run through the day boundary. If
                // that local date is the 10th of a month, the target is the 9th; on the 1st,
                // AddDays rolls back to the previous month's last day.
                var currentLocalDate = localDayBoundary.GetLocalDate(_timeProvider.GetUtcNow().UtcDateTime);
                targetDate = currentLocalDate.AddDays(-1);
            }
            else if (!DateOnly.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out targetDate))
            {
                // Only the exact yyyy-MM-dd pattern with invariant culture is accepted. Unpadded
                // month or day digits, or a trailing time, fail here and return 400 without
                // calling the service.
                return BadRequest(new ErrorDto
                {
                    Error = $"Invalid date format: {date}. Use ISO format like '2026-03-09'."
                });
            }

            var report = await _heroBattleReportService.GetDailyHeroBattleReportAsync(targetDate, cancellationToken);
            return Ok(report);
        }
        catch (Exception ex)
        {
            // This logs the raw query value, which is null when the default date was used.
            _logger.LogError(ex, "Failed to get hero battle report for date {Date}", date);
            return StatusCode(StatusCodes.Status500InternalServerError, new ErrorDto
            {
                Error = "Failed to get hero battle report"
            });
        }
    }

    [HttpGet("quavazo-history")]
    [ProducesResponseType(typeof(QuavazoStatisticsReportDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    public async Task<IActionResult> GetQuavazoHistoryReport(
        [FromQuery] string? range = null,
        CancellationToken cancellationToken = default)
    {
        // A missing or blank range uses the configured default. The default is validated the same
        // way, so a bad default also yields 400.
        var requestedRange = string.IsNullOrWhiteSpace(range)
            ? _quavazoStatisticsOptions.DefaultRange
            : range.Trim();

        // Validation runs outside the try, so only exceptions from the service call become 500.
        if (!TryResolveRange(requestedRange, out var resolvedRange, out var normalizedRangeKey))
        {
            return BadRequest(new ErrorDto
            {
                Error = $"Invalid range: {requestedRange}. Supported values: {string.Join(", ", QuavazoStatisticsRange.SupportedRanges.Keys)}.",
                ErrorCode = "QUAVAZO_HISTORY_INVALID_RANGE"
            });
        }

        try
        {
            var report = await _quavazoStatisticsReportService.GetReportAsync(
                resolvedRange,
                normalizedRangeKey,
                cancellationToken);

            return Ok(report);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get QuavaZo history report for range {Range}", normalizedRangeKey);

            return StatusCode(StatusCodes.Status500InternalServerError, new ErrorDto
            {
                Error = "Failed to get QuavaZo history report",
                ErrorCode = "QUAVAZO_HISTORY_REPORT_FAILED"
            });
        }
    }

    private bool TryResolveRange(string range, out TimeSpan resolvedRange, out string normalizedRangeKey)
    {
        var requestedRangeKey = range.Trim();
        // The lookup uses the dictionary's own key comparer. An unknown key returns false with a
        // zero span.
        if (!QuavazoStatisticsRange.SupportedRanges.TryGetValue(requestedRangeKey, out var resolved))
        {
            resolvedRange = default;
            normalizedRangeKey = requestedRangeKey;
            return false;
        }

        // A known range longer than MaxRangeHours is also rejected, and the caller returns the
        // same invalid-range 400 as for an unknown key. For example, with a cap of 48, a 168-hour
        // span fails.
        if (resolved.TotalHours > _quavazoStatisticsOptions.MaxRangeHours)
        {
            resolvedRange = resolved;
            normalizedRangeKey = requestedRangeKey;
            return false;
        }

        resolvedRange = resolved;
        // This returns the dictionary's stored spelling of the key. First picks the entry with the
        // same span whose key matches ignoring case, so the result differs from the input only
        // when the dictionary's comparer also ignores case.
        normalizedRangeKey = QuavazoStatisticsRange.SupportedRanges
            .First(item => item.Value == resolved && string.Equals(item.Key, requestedRangeKey, StringComparison.OrdinalIgnoreCase))
            .Key;
        return true;
    }
}
