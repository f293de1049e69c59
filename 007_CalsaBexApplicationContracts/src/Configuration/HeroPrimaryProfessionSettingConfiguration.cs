using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// A primary profession (an agent CLI family) as read from the presets.
/// </summary>
public class HeroPrimaryProfessionSettingConfiguration
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Family { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string? Icon { get; set; }
    public string SourceLabel { get; set; } = string.Empty;
    public AIProviderType ProviderType { get; set; }
    public int SortOrder { get; set; }
    public bool DefaultEnabled { get; set; }
    public bool IsBeta { get; set; }
    public Dictionary<string, string> DefaultParameters { get; set; } = new();
}
