/*
 * Carries the hero ids of a scenario roster and an optional expected version number.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SaveHeroScenarioRosterDto
{
    [Id(0)] public List<string> HeroIds { get; set; } = [];
    [Id(1)] public int? ExpectedVersion { get; set; }
}
