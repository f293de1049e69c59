/*
 * Serves two reports, validating and normalizing their inputs before delegating. The hero battle
 * report takes an optional exact date, which defaults to the day before today in the app's local
 * time zone. The history report takes a range key and falls back to the configured default. The
 * key is accepted only if it is supported and its length does not exceed the configured maximum
 * hours. Invalid input throws a warning-level business exception.
 */
using System.Globalization;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp;

namespace CalsaBex.Web.Services;

/// <summary>
/// Application service for retrieving hero battle reports.
/// </summary>
public sealed class ReportsAppService : IReportsAppService
{
    private readonly IHeroBattleReportService _heroBattleReportService;
    private readonly IQuavazoStatisticsReportService _quavazoStatisticsReportService;
    private readonly TimeProvider _timeProvider;
    private readonly QuavazoStatisticsOptions _options;

    public ReportsAppService(
        IHeroBattleReportService heroBattleReportService,
        IQuavazoStatisticsReportService quavazoStatisticsReportService,
        IOptions<QuavazoStatisticsOptions> quavazoStatisticsOptions,
        TimeProvider timeProvider)
    {
        _heroBattleReportService = heroBattleReportService;
        _quavazoStatisticsReportService = quavazoStatisticsReportService;
        _timeProvider = timeProvider;
        _options = quavazoStatisticsOptions.Value;
    }

    /// <summary>
    /// Gets the hero battle report for the specified date.
    /// </summary>
    /// <param name="date">The report date. If null, defaults to the latest completed local day.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The hero battle report DTO.</returns>
    /// <exception cref="BusinessException">Thrown when the date format is invalid.</exception>
    public Task<HeroBattleReportDto> GetHeroBattleReportAsync(
        string? date = null,
        CancellationToken cancellationToken = default)
    {
        DateOnly reportDate;

        // The current UTC time is converted to a local date before one day is subtracted, so near
        // midnight the result follows the local calendar rather than UTC.
        if (string.IsNullOrWhiteSpace(date))
        {
            // Default to the latest completed local day in the configured app timezone.
            reportDate = LocalDayBoundary.FromTimeProvider(_timeProvider)
                .GetLocalDate(_timeProvider.GetUtcNow().UtcDateTime)
                .AddDays(-1);
        }
        else if (!DateOnly.TryParseExact(
            date,
            "yyyy-MM-dd",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out reportDate))
        {
            // Reached when exact, culture-invariant parsing fails: the month and day each need two
            // digits, and another separator or extra text is rejected.
            throw new BusinessException(
                "PCode.Reports.InvalidDate",
                $"Invalid date format: {date}. Use ISO format like '2026-03-09'.",
                logLevel: LogLevel.Warning);
        }

        return _heroBattleReportService.GetDailyHeroBattleReportAsync(reportDate, cancellationToken);
    }

    public Task<QuavazoStatisticsReportDto> GetQuavazoHistoryReportAsync(
        string? range = null,
        CancellationToken cancellationToken = default)
    {
        // The configured default also goes through validation, so a default that is unsupported or
        // exceeds the maximum fails the same way as caller input.
        var requestedRange = string.IsNullOrWhiteSpace(range)
            ? _options.DefaultRange
            : range.Trim();

        if (!TryResolveRange(requestedRange, out var resolvedRange, out var normalizedRange))
        {
            throw new BusinessException(
                "QUAVAZO_HISTORY_INVALID_RANGE",
                $"Invalid range: {requestedRange}. Supported values: {string.Join(", ", QuavazoStatisticsRange.SupportedRanges.Keys)}.",
                logLevel: LogLevel.Warning);
        }

        return _quavazoStatisticsReportService.GetReportAsync(resolvedRange, normalizedRange, cancellationToken);
    }

    private bool TryResolveRange(string range, out TimeSpan resolvedRange, out string normalizedRangeKey)
    {
        var requestedRangeKey = range.Trim();
        if (!QuavazoStatisticsRange.SupportedRanges.TryGetValue(requestedRangeKey, out var resolved))
        {
            resolvedRange = default;
            normalizedRangeKey = requestedRangeKey;
            return false;
        }

        // A supported range can still be refused: a range of 168 hours with MaxRangeHours set to
        // 72 fails here.
        if (resolved.TotalHours > _options.MaxRangeHours)
        {
            resolvedRange = resolved;
            normalizedRangeKey = requestedRangeKey;
            return false;
        }

        resolvedRange = resolved;
        // Looks up the entry whose key matches the request without regard to letter case, so the
        // report service receives the key as spelled in SupportedRanges.
        normalizedRangeKey = QuavazoStatisticsRange.SupportedRanges
            .First(item => item.Value == resolved && string.Equals(item.Key, requestedRangeKey, StringComparison.OrdinalIgnoreCase))
            .Key;
        return true;
    }
}
