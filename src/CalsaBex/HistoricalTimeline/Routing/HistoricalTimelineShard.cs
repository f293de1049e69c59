/*
 * Describes one dated timeline shard; Create strips the time of day from both bounds, relabels
 * them as UTC, and derives the key and the .db file name from those two dates.
 */
namespace CalsaBex.HistoricalTimeline.Routing;

/// <summary>
/// 全服统一的历史时间轴分片描述。
/// </summary>
public sealed record HistoricalTimelineShard(
    string Key,
    string FileName,
    DateTime StartDateUtc,
    DateTime EndDateUtc)
{
    public static HistoricalTimelineShard Create(DateTime startDateUtc, DateTime endDateUtc)
    {
        var normalizedStartDateUtc = DateTime.SpecifyKind(startDateUtc.Date, DateTimeKind.Utc);
        var normalizedEndDateUtc = DateTime.SpecifyKind(endDateUtc.Date, DateTimeKind.Utc);
        // .Date drops the time without converting, so a Local input keeps its local calendar day
        // and is only relabelled as UTC.
        var key = $"timeline-{normalizedStartDateUtc:yyyy-MM-dd}_{normalizedEndDateUtc:yyyy-MM-dd}";
        return new HistoricalTimelineShard(
            key,
            $"{key}.db",
            normalizedStartDateUtc,
            normalizedEndDateUtc);
    }
}
