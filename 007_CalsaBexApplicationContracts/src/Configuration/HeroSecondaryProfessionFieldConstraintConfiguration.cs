namespace CalsaBex.Application.Contracts.Configuration;

public class HeroSecondaryProfessionFieldConstraintConfiguration
{
    public string Key { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
    public bool IsReadOnly { get; set; }
    public string? Description { get; set; }
}
