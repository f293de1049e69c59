/*
 * Serializable pending daily reward grant: a reward id, an amount, the time it occurred and a
 * source category.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState")]
public sealed class DailyAchievementPendingRewardGrantState
{
    [Id(0)]
    public string RewardId { get; set; } = string.Empty;

    [Id(1)]
    public long Amount { get; set; }

    [Id(2)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(3)]
    public string SourceCategory { get; set; } = string.Empty;
}
