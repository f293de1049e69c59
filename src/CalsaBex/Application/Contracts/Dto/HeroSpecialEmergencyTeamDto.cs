using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The special emergency team: the heroes used when no scenario roster applies. Version counts the
/// saves, for optimistic concurrency on update.
/// </summary>
[GenerateSerializer]
public class HeroSpecialEmergencyTeamDto
{
    [Id(0)] public List<HeroScenarioMemberDto> Members { get; set; } = [];
    [Id(1)] public int Version { get; set; }
    [Id(2)] public bool LegacyMigrated { get; set; }
    [Id(3)] public string? LegacySystemDefaultHeroId { get; set; }
    [Id(4)] public string Source { get; set; } = HeroSpecialEmergencyTeamSource.SpecialEmergencyTeam;
}
