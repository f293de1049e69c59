using System.Collections.Generic;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts.Configuration;

public class HeroModelSettingConfiguration
{
    public string Name { get; set; } = string.Empty;
    public string Family { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string SourceLabel { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public string PreferenceGroup { get; set; } = string.Empty;
    public List<string> DefaultParameters { get; set; } = [];
    public List<HeroModelFieldConstraintDto> FieldConstraints { get; set; } = [];
}
