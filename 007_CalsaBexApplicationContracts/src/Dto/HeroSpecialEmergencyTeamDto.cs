using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroSpecialEmergencyTeamDto
{
    [Id(0)] public List<HeroScenarioMemberDto> Members { get; set; } = [];
    [Id(1)] public string Version { get; set; } = string.Empty;
    [Id(2)] public bool LegacyMigrated { get; set; }
    [Id(3)] public string LegacySystemDefaultHeroId { get; set; } = string.Empty;
    [Id(4)] public string Source { get; set; } = string.Empty;
}
