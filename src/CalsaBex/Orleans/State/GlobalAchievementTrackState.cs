/*
 * Serializable lifetime progress for one global achievement track: the count, unlocked milestones,
 * reward totals, update time and a raw progress value.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.GlobalAchievementTrackState")]
public sealed class GlobalAchievementTrackState
{
    [Id(0)]
    public int LifetimeCount { get; set; }

    [Id(1)]
    public HashSet<int> UnlockedMilestones { get; set; } = [];

    [Id(2)]
    public long TotalRewardEarned { get; set; }

    [Id(3)]
    public long? LastRewardAmount { get; set; }

    [Id(4)]
    public DateTime? UpdatedAtUtc { get; set; }

    [Id(5)]
    public long RawProgressValue { get; set; }
}
