/*
 * Orleans-serialized request and result for applying a command to a hero scenario favorite. Every
 * reference property starts non-null, either as an empty string or as a new instance or list.
 */
using CalsaBex.Application.Contracts.Dto;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroScenarioFavoriteApplyRequest")]
public sealed class HeroScenarioFavoriteApplyRequest
{
    [Id(0)]
    public string FavoriteId { get; set; } = string.Empty;

    /// <summary>
    /// Reads 0 when the caller does not set it.
    /// </summary>
    [Id(1)]
    public int ExpectedFavoriteVersion { get; set; }

    [Id(2)]
    public HeroScenarioFavoriteCommandDto Command { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroScenarioFavoriteApplyResult")]
public sealed class HeroScenarioFavoriteApplyResult
{
    [Id(0)]
    public HeroScenarioFavoriteDto Favorite { get; set; } = new();

    [Id(1)]
    public List<HeroScenarioRosterDto> Scenarios { get; set; } = new();

    [Id(2)]
    public HeroSpecialEmergencyTeamDto Fallback { get; set; } = new();

    [Id(3)]
    public List<string> PreservedScenarioKeys { get; set; } = new();
}
