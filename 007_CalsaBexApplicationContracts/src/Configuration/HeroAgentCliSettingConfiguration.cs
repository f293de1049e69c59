using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Configuration;

public class HeroAgentCliSettingConfiguration
{
    public List<string> DefaultParameters { get; set; } = [];
    public string Features { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Family { get; set; }
    public string Icon { get; set; } = string.Empty;
    public string? SourceLabel { get; set; }
    public string ProviderType { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public bool DefaultEnabled { get; set; }
    public bool IsBeta { get; set; }
    public string BuiltInSkillsReasonCode { get; set; } = string.Empty;
}
