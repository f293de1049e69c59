using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// A secondary profession (a model) usable with the primary professions whose family is listed in
/// CompatiblePrimaryFamilies.
/// </summary>
public class HeroSecondaryProfessionSettingConfiguration
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Family { get; set; } = string.Empty;
    public string? PrimaryProfessionId { get; set; }
    public string? Summary { get; set; }
    public string? Icon { get; set; }
    public string? SourceLabel { get; set; }
    public int SortOrder { get; set; }
    public bool SupportsImage { get; set; }
    public List<string> CompatiblePrimaryFamilies { get; set; } = [];
    public Dictionary<string, string> DefaultParameters { get; set; } = new();
    public List<HeroSecondaryProfessionFieldConstraintConfiguration> FieldConstraints { get; set; } = [];
}
