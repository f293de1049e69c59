using CalsaBex.DomainServices;

namespace CalsaBex.Application;

/// <summary>
/// The QuavaZo public balance over one time range: a point per minute bucket from the first known
/// value to the last recorded bucket, and the figures at the end of the range.
/// </summary>
public sealed record QuavazoStatisticsRangeReportData(
    DateTime RangeStartUtc,
    DateTime RangeEndUtc,
    int BucketMinutes,
    bool HasFilledGaps,
    bool HasRecordedHistory,
    QuavazoStatisticsRangeSummary Summary,
    IReadOnlyList<QuavazoStatisticsRangePoint> PublicSeries);

/// <summary>
/// The balances of the last point and how much the public balance changed over the series.
/// </summary>
public sealed record QuavazoStatisticsRangeSummary(
    long CurrentPublicBalance,
    long CurrentTotalBalance,
    long CurrentAccumulatedTotalBalance,
    long NetChange,
    DateTime? LastUpdatedAtUtc);

/// <summary>
/// One minute bucket; <see cref="IsFilled"/> marks a bucket with no record of its own that carries
/// the previous value forward.
/// </summary>
public sealed record QuavazoStatisticsRangePoint(
    DateTime BucketMinuteUtc,
    long Balance,
    long TotalBalance,
    long AccumulatedTotalBalance,
    bool IsFilled);

/// <summary>
/// Reads the public history of a range and turns it into a minute series. Minutes without a record
/// between two known values take the earlier value. With
/// <c>fillGapsForwardFromLatestBefore</c>, the latest record before the range gives the value from
/// the range start up to the first record in it, or over the whole range when it has none.
/// </summary>
public static class QuavazoStatisticsRangeReportBuilder
{
    private const int BucketMinutes = 1;

    public static async Task<QuavazoStatisticsRangeReportData> BuildAsync(
        IQuavazoStatisticsRepository repository,
        DateTime rangeStartUtc,
        DateTime rangeEndUtc,
        bool fillGapsForwardFromLatestBefore,
        CancellationToken cancellationToken = default)
    {
        var startBucket = TruncateToMinute(rangeStartUtc);
        var endBucket = TruncateToMinute(rangeEndUtc);
        var records = await repository.GetPublicHistoryAsync(startBucket, endBucket, cancellationToken);
        QuavazoPublicHistoryRecord? baseline = null;
        if (fillGapsForwardFromLatestBefore && (records.Count == 0 || records[0].BucketMinuteUtc > startBucket))
        {
            baseline = await repository.GetLatestPublicHistoryAsync(startBucket, cancellationToken);
        }

        var series = new List<QuavazoStatisticsRangePoint>();
        var previous = baseline;
        var cursor = startBucket;
        foreach (var record in records.OrderBy(record => record.BucketMinuteUtc))
        {
            var bucket = TruncateToMinute(record.BucketMinuteUtc);
            if (previous is not null)
            {
                for (; cursor < bucket; cursor = cursor.AddMinutes(BucketMinutes))
                {
                    series.Add(Point(cursor, previous, isFilled: true));
                }
            }

            series.Add(Point(bucket, record, isFilled: false));
            previous = record;
            cursor = bucket.AddMinutes(BucketMinutes);
        }

        if (records.Count == 0 && baseline is not null)
        {
            for (; cursor <= endBucket; cursor = cursor.AddMinutes(BucketMinutes))
            {
                series.Add(Point(cursor, baseline, isFilled: true));
            }
        }

        var last = series.LastOrDefault();
        var first = series.FirstOrDefault();
        var lastUpdated = records.Count > 0 ? records.Max(record => record.UpdatedAtUtc) : baseline?.UpdatedAtUtc;
        return new QuavazoStatisticsRangeReportData(
            rangeStartUtc,
            rangeEndUtc,
            BucketMinutes,
            series.Any(point => point.IsFilled),
            records.Count > 0 || baseline is not null,
            new QuavazoStatisticsRangeSummary(
                last?.Balance ?? 0,
                last?.TotalBalance ?? 0,
                last?.AccumulatedTotalBalance ?? 0,
                (last?.Balance ?? 0) - (first?.Balance ?? 0),
                lastUpdated),
            series);
    }

    private static QuavazoStatisticsRangePoint Point(DateTime bucket, QuavazoPublicHistoryRecord record, bool isFilled)
        => new(bucket, record.Balance, record.TotalBalance, record.AccumulatedTotalBalance, isFilled);

    private static DateTime TruncateToMinute(DateTime value)
    {
        var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        return new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerMinute, DateTimeKind.Utc);
    }
}
