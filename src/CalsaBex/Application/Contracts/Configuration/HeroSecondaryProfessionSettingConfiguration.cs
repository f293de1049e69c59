namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// One secondary profession (model) of the catalog, tied to a main profession and the primary
/// families it works with.
/// </summary>
public class HeroSecondaryProfessionSettingConfiguration
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Family { get; set; } = string.Empty;

    public string? PrimaryProfessionId { get; set; }

    public string? Summary { get; set; }

    public string? Icon { get; set; }

    public string SourceLabel { get; set; } = string.Empty;

    public int SortOrder { get; set; }

    public bool SupportsImage { get; set; }

    public List<string> CompatiblePrimaryFamilies { get; set; } = [];

    public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public List<HeroSecondaryProfessionFieldConstraintConfiguration> FieldConstraints { get; set; } = [];
}

/// <summary>
/// A field-level constraint of a secondary profession, matched by Key.
/// </summary>
public class HeroSecondaryProfessionFieldConstraintConfiguration
{
    public string Key { get; set; } = string.Empty;

    public bool IsRequired { get; set; }

    public bool IsReadOnly { get; set; }

    public string? Description { get; set; }
}
