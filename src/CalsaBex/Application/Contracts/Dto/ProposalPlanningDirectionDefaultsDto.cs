/*
 * Default enabled planning directions for each agent CLI, with a schema version string.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalPlanningDirectionDefaultsDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public List<ProposalPlanningDirectionAgentCliDefaultsDto> AgentClis { get; set; } = [];
}
