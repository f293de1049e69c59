/*
 * Carries one hero's reward request for a probe, with the consumed power as a long and the time it
 * happened.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.HeroGameRewardRequest")]
public sealed class HeroGameRewardRequest
{
    [Id(0)]
    public string ProbeId { get; set; } = string.Empty;

    [Id(1)]
    public string HeroId { get; set; } = string.Empty;

    [Id(2)]
    public long ConsumedPowerM { get; set; }

    [Id(3)]
    public DateTime OccurredAtUtc { get; set; }
}
