using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskAgentRequirementDto
{
    [Id(0)] public string Mode { get; set; } = string.Empty;
    [Id(1)] public List<AgentPoolAgent> Agents { get; set; } = [];
}
