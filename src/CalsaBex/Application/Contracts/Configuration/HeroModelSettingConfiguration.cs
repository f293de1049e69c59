using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// A configured model. AgentCliId binds it to one agent CLI; otherwise it is offered for every
/// agent CLI whose family is in CompatiblePrimaryFamilies.
/// </summary>
public class HeroModelSettingConfiguration
{
    public string Id { get; set; } = string.Empty;
    public string? AgentCliId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Family { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string? Icon { get; set; }
    public string? SourceLabel { get; set; }
    public int SortOrder { get; set; }
    public string? PreferenceGroup { get; set; }
    public List<string> CompatiblePrimaryFamilies { get; set; } = [];
    public Dictionary<string, string> DefaultParameters { get; set; } = new();
    public List<HeroModelFieldConstraintConfiguration> FieldConstraints { get; set; } = [];
}
