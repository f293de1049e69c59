/*
 * Serializable pending global reward grant, with the same four fields as the daily pending grant:
 * reward id, amount, occurrence time and source category.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.GlobalAchievementPendingRewardGrantState")]
public sealed class GlobalAchievementPendingRewardGrantState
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
