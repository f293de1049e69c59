/*
 * Which agents a preset task needs, given as a Mode string and a list of agent names.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskAgentRequirementDto
{
    [Id(0)] public string Mode { get; set; } = string.Empty;
    [Id(1)] public List<string> Agents { get; set; } = [];
}
