using Orleans;

namespace CalsaBex.Orleans.State;

/// <summary>
/// Grain-owned state for a user's Quavazo auto-growth accumulator.
///
/// Tracks today's online-minute count, last counted minute-bucket, set of granted
/// milestone ticks, and accumulated auto-growth for the day.
/// </summary>
[GenerateSerializer, Alias("PCode.Orleans.State.QuavazoAutoGrowthLedger")]
public class QuavazoAutoGrowthLedger
{
    /// <summary>
    /// Gets or sets the UTC date key for the current day.
    /// </summary>
    [Id(0)]
    public string TodayKeyUtc { get; set; } = "";

    /// <summary>
    /// Gets or sets the count of online minutes counted today.
    /// </summary>
    [Id(1)]
    public int OnlineMinutesToday { get; set; }

    /// <summary>
    /// Gets or sets the last counted minute bucket UTC timestamp.
    /// </summary>
    [Id(2)]
    public DateTime? LastCountedMinuteBucketUtc { get; set; }

    /// <summary>
    /// Gets or sets the set of milestone tick values (minutes) that have already been granted today.
    /// </summary>
    [Id(3)]
    public HashSet<int> GrantedMilestoneMinutes { get; set; } = new();

    /// <summary>
    /// Gets or sets the total auto-growth amount earned today.
    /// </summary>
    [Id(4)]
    public long EarnedToday { get; set; }

    /// <summary>
    /// Gets or sets the UTC timestamp of the most recent online heartbeat.
    /// </summary>
    [Id(5)]
    public DateTime? LastHeartbeatAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the UTC timestamp of the most recent presence report.
    /// </summary>
    [Id(6)]
    public DateTime? LastPresenceReportedAtUtc { get; set; }
}
