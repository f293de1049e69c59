/*
 * Maps instants to fixed seven-day timeline shards counted from AnchorStartUtc. ResolveShard picks
 * the week that contains one instant, and GetOverlappingShards lists every week that a range
 * touches. Both pass their input through NormalizeOccurredAt first.
 */
namespace CalsaBex.HistoricalTimeline.Routing;

/// <summary>
/// 全服统一周分片解析器。
/// </summary>
/// <remarks>
/// 这里沿用历史时间轴库当前锚定的周期窗口：
/// 2026-04-13 00:00:00 UTC 起，每 7 天切换一个分片。
/// </remarks>
public sealed class WeeklyTimelineShardResolver
{
    public static readonly DateTime AnchorStartUtc = new(2026, 4 ,13, 0, 0, 0, DateTimeKind.Utc);

    public HistoricalTimelineShard ResolveShard(DateTime occurredAtUtc)
    {
        var normalizedUtc = NormalizeOccurredAt(occurredAtUtc);
        // Instants before the anchor are clamped onto it, so they all fall into the first shard
        // rather than a negative week.
        var strictOccurredAtUtc = normalizedUtc < AnchorStartUtc ? AnchorStartUtc : normalizedUtc;
        var days = (strictOccurredAtUtc.Date - AnchorStartUtc.Date).Days;
        // Integer division floors the day offset: 10 days after the anchor gives weekIndex 1, so
        // the shard starts 7 days and ends 13 days after the anchor, with both ends inclusive.
        var weekIndex = days / 7;
        var startDateUtc = AnchorStartUtc.Date.AddDays(weekIndex * 7);
        var endDateUtc = startDateUtc.AddDays(6);
        return HistoricalTimelineShard.Create(startDateUtc, endDateUtc);
    }

    public IReadOnlyList<HistoricalTimelineShard> GetOverlappingShards(DateTime rangeStartUtc, DateTime rangeEndUtc)
    {
        var normalizedStartUtc = NormalizeOccurredAt(rangeStartUtc);
        var normalizedEndUtc = NormalizeOccurredAt(rangeEndUtc);
        if (normalizedEndUtc < normalizedStartUtc)
        {
            throw new ArgumentException("Range end must be greater than or equal to range start.");
        }

        // A range lying wholly before the anchor still yields exactly one shard, the first.
        if (normalizedEndUtc < AnchorStartUtc)
        {
            return [ResolveShard(AnchorStartUtc)];
        }

        var strictStartUtc = normalizedStartUtc < AnchorStartUtc ? AnchorStartUtc : normalizedStartUtc;
        var result = new List<HistoricalTimelineShard>();
        // The loop starts at the shard that holds the clamped start and steps in whole weeks up to
        // the shard that holds the end.
        var currentDateUtc = ResolveShard(strictStartUtc).StartDateUtc;
        var lastDateUtc = ResolveShard(normalizedEndUtc).StartDateUtc;
        while (currentDateUtc <= lastDateUtc)
        {
            var shardEndUtc = currentDateUtc.AddDays(6);
            result.Add(HistoricalTimelineShard.Create(currentDateUtc, shardEndUtc));
            currentDateUtc = currentDateUtc.AddDays(7);
        }

        return result;
    }

    private static DateTime NormalizeOccurredAt(DateTime value)
    {
        // An unset DateTime is read as the current time.
        if (value == default)
        {
            return DateTime.UtcNow;
        }

        // Unspecified kinds are converted as if they were local time.
        return value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
    }
}
