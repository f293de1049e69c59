/*
 * Returns the outcome of consuming power for a probe. Two separate flags report whether the
 * consumption was applied and whether it had already been processed. The hero id may be null.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoConsumeResult")]
public sealed class QuavazoConsumeResult
{
    [Id(0)]
    public string ProbeId { get; set; } = string.Empty;

    [Id(1)]
    public string? HeroId { get; set; }

    [Id(2)]
    public long ConsumedPowerM { get; set; }

    [Id(3)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(4)]
    public bool WasApplied { get; set; }

    [Id(5)]
    public bool WasAlreadyProcessed { get; set; }
}
