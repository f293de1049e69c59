using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// One document subject theme of App:DocumentSubjectThemes: offered when <see cref="Enabled"/> and, where
/// <see cref="RequiredDlcId"/> is set, only while that DLC is active.
/// </summary>
public class DocumentSubjectThemeConfiguration
{
    public string Id { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public string DisplayNameKey { get; set; } = string.Empty;
    public string DescriptionKey { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public List<string> PreviewSlotKeys { get; set; } = [];
    public string? RequiredDlcId { get; set; }
}
