/*
 * The request that starts proposal generation. It carries an optional explore-mode flag, a list of
 * planning directions, an optional content language and the id of the hero.
 */
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GenerateProposalRequestDto
{
    [Id(0)] public bool? EnableExploreMode { get; set; }
    [Id(1)] public List<PlanningDirectionOptionDto>? PlanningDirections { get; set; } = [];
    [Id(2)] public string? ProposalContentLanguage { get; set; }
    [Id(3)] public string HeroId { get; set; } = string.Empty;
}
