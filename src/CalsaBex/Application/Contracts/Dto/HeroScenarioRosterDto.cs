/*
 * Scenario roster extending the catalog item with a version, a kind (default "standard"), lock
 * state and members; its Ids 5, 6 and 18–20 avoid the base class's 0–4 and 7–17.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioRosterDto")]
public class HeroScenarioRosterDto : HeroScenarioCatalogItemDto
{
    [Id(5)]
    public int Version { get; set; }

    [Id(18)]
    public string Kind { get; set; } = "standard";

    [Id(19)]
    public bool IsLocked { get; set; }

    [Id(20)]
    public string LockReason { get; set; }

    [Id(6)]
    public List<HeroScenarioMemberDto> Members { get; set; } = new();
}
