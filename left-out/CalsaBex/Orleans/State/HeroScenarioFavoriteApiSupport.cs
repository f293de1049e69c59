/*
 * Holds the request and result exchanged through Orleans when a hero scenario favorite command is
 * applied. Each [Id] number fixes a field's identity in serialized data, so renumbering one breaks
 * reading data already written.
 */
using Orleans;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
public sealed class HeroScenarioFavoriteApplyRequest
{
    [Id(0)]
    public string FavoriteId { get; set; } = string.Empty;

    [Id(1)]
    public int ExpectedFavoriteVersion { get; set; }

    [Id(2)]
    public HeroScenarioFavoriteCommandDto? Command { get; set; }
}

[GenerateSerializer]
public sealed class HeroScenarioFavoriteApplyResult
{
    [Id(0)]
    public HeroScenarioFavoriteDto? Favorite { get; set; }

    [Id(1)]
    public List<HeroScenarioRosterDto>? Scenarios { get; set; }

    [Id(2)]
    public HeroSpecialEmergencyTeamDto? Fallback { get; set; }

    [Id(3)]
    public List<string>? PreservedScenarioKeys { get; set; }
}
