using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// One main profession preset: the agent CLI family and provider it runs on, with its defaults.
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

    public bool DefaultEnabled { get; set; } = true;

    public bool IsBeta { get; set; }

    public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
