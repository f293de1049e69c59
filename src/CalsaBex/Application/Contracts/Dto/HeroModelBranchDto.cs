/*
 * Groups the model settings offered under one agent CLI into system-default and custom lists;
 * ModelCatalogSource defaults to the same "system-default" string that HeroModelSettingDto.Source
 * uses.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public class HeroModelBranchDto
{
    public string AgentCliId { get; set; } = string.Empty;

    public string AgentCliName { get; set; } = string.Empty;

    public string AgentCliFamily { get; set; } = string.Empty;

    public List<HeroModelSettingDto> SystemDefaultItems { get; set; } = new();

    public List<HeroModelSettingDto> CustomItems { get; set; } = new();

    public string ModelCatalogSource { get; set; } = "system-default";
}
