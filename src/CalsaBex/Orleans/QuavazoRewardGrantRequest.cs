/*
 * An Orleans-serialized request to grant a reward, holding its identifier, amount, time of
 * occurrence and source category.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer, Alias("CalsaBex.Orleans.QuavazoRewardGrantRequest")]
public sealed class QuavazoRewardGrantRequest
{
    [Id(0)] public string RewardId { get; set; } = string.Empty;
    [Id(1)] public long Amount { get; set; }
    [Id(2)] public DateTime OccurredAtUtc { get; set; }
    [Id(3)] public string SourceCategory { get; set; } = string.Empty;
}
