/*
 * Serializable Orleans data shapes for round settlement: per-hero consumption hits, per-hero
 * results split into hero-bound and public-supplement parts, and hero balance snapshots.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer, Alias("CalsaBex.Orleans.QuavazoRoundSettlementHeroHit")]
public sealed class QuavazoRoundSettlementHeroHit
{
    /// <summary>
    /// Orleans identifies serialized members by these Id numbers, not by property names, so
    /// renumbering them stops previously serialized values from reading back correctly.
    /// </summary>
    [Id(0)] public string HeroId { get; set; } = string.Empty;
    [Id(1)] public long ConsumedPowerM { get; set; }
}

[GenerateSerializer, Alias("CalsaBex.Orleans.QuavazoRoundSettlementHeroResult")]
public sealed class QuavazoRoundSettlementHeroResult
{
    [Id(0)] public string HeroId { get; set; } = string.Empty;
    [Id(1)] public long HeroBoundConsumedPowerM { get; set; }
    [Id(2)] public long PublicSupplementConsumedPowerM { get; set; }
    [Id(3)] public long TotalConsumedPowerM { get; set; }
}

[GenerateSerializer, Alias("CalsaBex.Orleans.QuavazoHeroBalanceSnapshot")]
public sealed class QuavazoHeroBalanceSnapshot
{
    [Id(0)] public string HeroId { get; set; } = string.Empty;
    [Id(1)] public long Balance { get; set; }
}
