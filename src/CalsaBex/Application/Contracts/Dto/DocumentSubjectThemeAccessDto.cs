/*
 * Gives the baseline theme id, whether extended themes are unlocked, and the id of the DLC they
 * require.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DocumentSubjectThemeAccessDto
{
    [Id(0)] public string BaselineThemeId { get; set; } = string.Empty;
    [Id(1)] public bool ExtendedThemesUnlocked { get; set; }
    [Id(2)] public string RequiredDlcId { get; set; } = string.Empty;
}
