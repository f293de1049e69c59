namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DocumentSubjectThemeAccess
{
    [Id(0)] public string BaselineThemeId { get; set; } = string.Empty;
    [Id(1)] public bool ExtendedThemesUnlocked { get; set; }
}
