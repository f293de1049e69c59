/*
 * Serializable per-bucket daily progress: a progress count, reward totals, the last reward amount
 * and update time, and the set of threshold values already claimed.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.DailyAchievementBucketState")]
public sealed class DailyAchievementBucketState
{
    [Id(0)]
    public int Progress { get; set; }

    [Id(1)]
    public long TotalRewardEarned { get; set; }

    [Id(2)]
    public long? LastRewardAmount { get; set; }

    [Id(3)]
    public DateTime? UpdatedAtUtc { get; set; }

    [Id(4)]
    public HashSet<int> ClaimedThresholds { get; set; } = [];
}
