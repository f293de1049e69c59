/*
 * Groups a hero's equipment choices (style, CLI, model), traits and string settings; Cli, Model,
 * Traits and AdditionalSettings start non-null, while Style and BuiltInSkills stay null until
 * assigned.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public class HeroConfigurationDto
{
    public HeroEquipmentDto Style { get; set; }

    public string AgentCliFamily { get; set; }

    public string ModelFamily { get; set; }

    public string AgentCliModelSummary { get; set; }

    public HeroEquipmentDto Cli { get; set; } = new();

    public HeroEquipmentDto Model { get; set; } = new();

    public List<HeroTraitDto> Traits { get; set; } = new();

    public Dictionary<string, string> BuiltInSkills { get; set; }

    public Dictionary<string, string> AdditionalSettings { get; set; } = new();
}
