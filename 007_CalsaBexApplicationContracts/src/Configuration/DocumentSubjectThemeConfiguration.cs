using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// One theme entry of App:DocumentSubjectThemes:Themes. Unlike the DocumentSubjectThemeDto sent
/// to clients, it says whether the theme is offered and which DLC unlocks it.
/// </summary>
public class DocumentSubjectThemeConfiguration
{
    public string Id { get; set; } = string.Empty;
    public string DisplayNameKey { get; set; } = string.Empty;
    public string DescriptionKey { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public List<string> PreviewSlotKeys { get; set; } = [];
    public bool Enabled { get; set; }
    public string? RequiredDlcId { get; set; }
}
