using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;

namespace CalsaBex.Application;

/// <summary>
/// Builds the QuaVaZo public-balance history for the last <c>range</c> up to now, one point a
/// minute, with gaps carried forward from the latest record before the window.
/// </summary>
public sealed class QuavazoStatisticsReportService : IQuavazoStatisticsReportService
{
    private readonly IQuavazoStatisticsRepository _quavazoStatisticsRepository;
    private readonly TimeProvider _timeProvider;

    public QuavazoStatisticsReportService(
        IQuavazoStatisticsRepository quavazoStatisticsRepository,
        TimeProvider timeProvider)
    {
        _quavazoStatisticsRepository = quavazoStatisticsRepository;
        _timeProvider = timeProvider;
    }

    public async Task<QuavazoStatisticsReportDto> GetReportAsync(
        TimeSpan range,
        string rangeKey,
        CancellationToken cancellationToken = default)
    {
        // A zero or negative range is rejected before the clock is read.
        if (range <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(range), range, "The report range must be positive.");
        }

        // Now is read once and ends the window. A range of one hour read at 12:00 UTC covers 11:00
        // to 12:00.
        var rangeEndUtc = _timeProvider.GetUtcNow().UtcDateTime;
        var rangeStartUtc = rangeEndUtc - range;
        var data = await QuavazoStatisticsRangeReportBuilder.BuildAsync(
            _quavazoStatisticsRepository,
            rangeStartUtc,
            rangeEndUtc,
            fillGapsForwardFromLatestBefore: true,
            cancellationToken);

        return new QuavazoStatisticsReportDto
        {
            Range = rangeKey,
            Metadata = new QuavazoStatisticsMetadataDto
            {
                RangeStartUtc = data.RangeStartUtc,
                RangeEndUtc = data.RangeEndUtc,
                BucketMinutes = data.BucketMinutes,
                HasFilledGaps = data.HasFilledGaps,
                HasRecordedHistory = data.HasRecordedHistory
            },
            Summary = new QuavazoStatisticsSummaryDto
            {
                CurrentPublicBalance = data.Summary.CurrentPublicBalance,
                CurrentTotalBalance = data.Summary.CurrentTotalBalance,
                CurrentAccumulatedTotalBalance = data.Summary.CurrentAccumulatedTotalBalance,
                NetChange = data.Summary.NetChange,
                LastUpdatedAtUtc = data.Summary.LastUpdatedAtUtc
            },
            PublicSeries = data.PublicSeries
                .Select(point => new QuavazoPublicHistoryPointDto
                {
                    BucketMinuteUtc = point.BucketMinuteUtc,
                    Balance = point.Balance,
                    TotalBalance = point.TotalBalance,
                    AccumulatedTotalBalance = point.AccumulatedTotalBalance,
                    IsFilled = point.IsFilled
                })
                .ToList()
        };
    }
}
