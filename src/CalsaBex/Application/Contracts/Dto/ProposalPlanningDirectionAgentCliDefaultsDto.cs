/*
 * For one agent CLI, the proposal planning directions enabled by default.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalPlanningDirectionAgentCliDefaultsDto
{
    [Id(0)] public string AgentCli { get; set; } = string.Empty;
    [Id(1)] public List<string> EnabledDirections { get; set; } = [];
}
