/*
 * Carries the editable fields of a hero model tied to an agent CLI: naming, display data, sort
 * position, default parameters and field constraints.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateHeroModelDto
{
    [Id(0)] public string AgentCliId { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Family { get; set; } = string.Empty;
    [Id(3)] public string Summary { get; set; } = string.Empty;
    [Id(4)] public string? Icon { get; set; }
    [Id(5)] public string SourceLabel { get; set; } = string.Empty;
    [Id(6)] public int SortOrder { get; set; }
    /// <summary>
    /// Default parameters map names to string values and start as an empty dictionary.
    /// </summary>
    [Id(7)] public Dictionary<string, string> DefaultParameters { get; set; } = new();
    [Id(8)] public List<HeroModelFieldConstraintDto> FieldConstraints { get; set; } = [];
}
