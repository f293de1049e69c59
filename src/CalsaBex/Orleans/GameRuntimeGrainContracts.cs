using System;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Represents one persisted game-origin reward result returned by the hero game runtime.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.HeroGameRewardResult")]
public sealed class HeroGameRewardResult
{
    /// <summary>
    /// Gets or sets the stored game probe identifier.
    /// </summary>
    [Id(0)]
    public string ProbeId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the stored hero identifier.
    /// </summary>
    [Id(1)]
    public string HeroId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the stored hero experience in modeled units.
    /// </summary>
    [Id(2)]
    public long StoredExperienceM { get; set; }

    /// <summary>
    /// Gets or sets the UTC occurrence timestamp.
    /// </summary>
    [Id(3)]
    public DateTime OccurredAtUtc { get; set; }
}

/// <summary>
/// Represents one round-settlement request sent from the game runtime to the main Orleans authority.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoRoundSettlementRequest")]
public sealed class QuavazoRoundSettlementRequest
{
    /// <summary>
    /// Gets or sets the stable round identifier.
    /// </summary>
    [Id(0)]
    public string RoundId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UTC occurrence timestamp.
    /// </summary>
    [Id(1)]
    public DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the requested draw count.
    /// </summary>
    [Id(2)]
    public int RequestedDrawCount { get; set; }

    /// <summary>
    /// Gets or sets the public-power amount consumed by one draw in modeled units.
    /// </summary>
    [Id(3)]
    public long ConsumedPowerPerDrawM { get; set; }
}

/// <summary>
/// Represents the round-settlement result returned by the quavazo Orleans authority.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoRoundSettlementResult")]
public sealed class QuavazoRoundSettlementResult
{
    /// <summary>
    /// Gets or sets the round identifier.
    /// </summary>
    [Id(0)]
    public string RoundId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UTC occurrence timestamp.
    /// </summary>
    [Id(1)]
    public DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// Gets a value indicating whether the round settlement was newly applied.
    /// </summary>
    [Id(2)]
    public bool WasApplied { get; set; }

    /// <summary>
    /// Gets a value indicating whether the round had already been processed before this call.
    /// </summary>
    [Id(3)]
    public bool WasAlreadyProcessed { get; set; }

    /// <summary>
    /// Gets or sets the requested draw count.
    /// </summary>
    [Id(4)]
    public int RequestedDrawCount { get; set; }

    /// <summary>
    /// Gets or sets the applied draw count.
    /// </summary>
    [Id(5)]
    public int AppliedDrawCount { get; set; }

    /// <summary>
    /// Gets or sets the total public-power amount consumed during the round.
    /// </summary>
    [Id(6)]
    public long PublicConsumedPowerM { get; set; }

    /// <summary>
    /// Gets or sets the updated quavazo snapshot for one stable actor key.
    /// </summary>
    [Id(8)]
    public QuavazoSnapshot? Snapshot { get; set; }

    /// <summary>
    /// Gets or sets the stable failure code when the round could not be settled.
    /// </summary>
    [Id(9)]
    public string? FailureCode { get; set; }
}

/// <summary>
/// Represents an inspect-focused debug snapshot of game-driver probe settings.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoGameDriverDebugSettingsSnapshot")]
public sealed class QuavazoGameDriverDebugSettingsSnapshot
{
    /// <summary>
    /// Gets or sets the nullable probe interval override in seconds.
    /// </summary>
    [Id(0)]
    public int? ProbeIntervalSecondsOverride { get; set; }

    /// <summary>
    /// Gets or sets the nullable UTC timestamp of the last update.
    /// </summary>
    [Id(1)]
    public DateTime? UpdatedAtUtc { get; set; }
}
