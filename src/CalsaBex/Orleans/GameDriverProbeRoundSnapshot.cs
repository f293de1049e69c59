/*
 * Holds the serializable state of one probe round. It records its timing, its settlement flags and
 * status, the candidate, hit and dispatched hero id lists, an optional public supplement target,
 * and the successful draws, each of which carries its own probe payload.
 */
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// The Id numbers, not the property names, identify members in Orleans serialized data, so existing
/// numbers must stay fixed and new members need unused ones.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.GameDriverProbeRoundSnapshot")]
public sealed class GameDriverProbeRoundSnapshot
{
    [Id(0)]
    public string ProbeId { get; set; } = string.Empty;

    [Id(1)]
    public DateTime CreatedAtUtc { get; set; }

    [Id(2)]
    public DateTime ExpiresAtUtc { get; set; }

    [Id(3)]
    public bool IsSettled { get; set; }

    [Id(4)]
    public DateTime? SettledAtUtc { get; set; }

    [Id(5)]
    public string? AckConnectionId { get; set; }

    [Id(6)]
    public DateTime? FollowUpCompletedAtUtc { get; set; }

    /// <summary>
    /// Declared non-nullable but null until assigned, because null! only silences the compiler, so
    /// whoever builds a snapshot must set it.
    /// </summary>
    [Id(7)]
    public CalsaBex.Application.Contracts.Dto.AdventureProbePayloadDto Probe { get; set; } = null!;

    [Id(8)]
    public string RoundId { get; set; } = string.Empty;

    [Id(9)]
    public List<string> CandidateHeroIds { get; set; } = new();

    [Id(10)]
    public List<string> IndividualHitHeroIds { get; set; } = new();

    [Id(11)]
    public string? PublicSupplementTargetHeroId { get; set; }

    [Id(12)]
    public bool WasPublicSupplementApplied { get; set; }

    /// <summary>
    /// A free-form string that starts empty, and no allowed values are defined in this type.
    /// </summary>
    [Id(13)]
    public string SettlementStatus { get; set; } = string.Empty;

    [Id(14)]
    public DateTime? SettlementRequestedAtUtc { get; set; }

    [Id(15)]
    public List<string> DispatchedHeroIds { get; set; } = new();

    [Id(16)]
    public List<GameDriverRoundDispatchProbe> SuccessfulDraws { get; set; } = new();
}

/// <summary>
/// The alias, not the CLR type name, identifies this type in serialized data, so renaming or moving
/// the class keeps stored data readable.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.GameDriverRoundDispatchProbe")]
public sealed class GameDriverRoundDispatchProbe
{
    [Id(0)]
    public string HeroId { get; set; } = string.Empty;

    [Id(1)]
    public bool IsPublicSupplement { get; set; }

    [Id(2)]
    public CalsaBex.Application.Contracts.Dto.AdventureProbePayloadDto Probe { get; set; } = null!;
}
