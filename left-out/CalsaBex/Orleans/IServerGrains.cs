/*
 * Declares a string-keyed Orleans grain contract that reads and replaces two configuration
 * snapshots, plus a serializable record of one probe round's lifecycle. The round record carries
 * timing, acknowledgement, hero targeting and settlement data.
 */
using System.Text.Json.Serialization;
using Orleans;
using Orleans.Concurrency;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

public interface ISystemConfigurationGrain : IGrainWithStringKey
{
    Task<SecondaryProfessionCatalogSystemSnapshot> GetSecondaryProfessionCatalogAsync();
    Task SetSecondaryProfessionCatalogAsync(SecondaryProfessionCatalogSystemSnapshot snapshot);
    /// <summary>
    /// Lets this read run while other calls on the same activation are still in progress, so it may
    /// observe state mid-update.
    /// </summary>
    [AlwaysInterleave]
    Task<QuavazoGameDriverDebugSettingsSnapshot> GetQuavazoGameDriverDebugSettingsAsync();
    Task SetQuavazoGameDriverDebugSettingsAsync(QuavazoGameDriverDebugSettingsSnapshot snapshot);
}

[GenerateSerializer]
public sealed class GameDriverProbeRoundSnapshot
{
    [Id(0)] public string ProbeId { get; set; } = string.Empty;
    /// <summary>
    /// Orleans matches fields by these Id numbers, not by declaration order, so changing or reusing
    /// one breaks reading previously serialized rounds.
    /// </summary>
    [Id(8)] public string RoundId { get; set; } = string.Empty;
    [Id(1)] public DateTime CreatedAtUtc { get; set; }
    [Id(2)] public DateTime ExpiresAtUtc { get; set; }
    [Id(3)] public bool IsSettled { get; set; }
    [Id(4)] public DateTime? SettledAtUtc { get; set; }
    [Id(5)] public string? AckConnectionId { get; set; }
    [Id(6)] public DateTime? FollowUpCompletedAtUtc { get; set; }
    [Id(7)] public AdventureProbePayloadDto Probe { get; set; } = new();
    /// <summary>
    /// The list properties start empty rather than null.
    /// </summary>
    [Id(9)] public List<string> CandidateHeroIds { get; set; } = [];
    [Id(10)] public List<string> IndividualHitHeroIds { get; set; } = [];
    [Id(11)] public string? PublicSupplementTargetHeroId { get; set; }
    [Id(12)] public bool WasPublicSupplementApplied { get; set; }
    /// <summary>
    /// Status is a free-form string that starts as "Pending".
    /// </summary>
    [Id(13)] public string SettlementStatus { get; set; } = "Pending";
    [Id(14)] public DateTime? SettlementRequestedAtUtc { get; set; }
    [Id(15)] public List<string> DispatchedHeroIds { get; set; } = [];
    [Id(16)] public List<GameDriverRoundDispatchProbe> SuccessfulDraws { get; set; } = [];
}
