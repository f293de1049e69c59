/*
 * A document subject theme as listed to the client: its id, localization keys for name and
 * description, sort position and preview slot keys.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DocumentSubjectThemeDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string DisplayNameKey { get; set; } = string.Empty;
    [Id(2)] public string DescriptionKey { get; set; } = string.Empty;
    [Id(3)] public int SortOrder { get; set; }
    [Id(4)] public List<string> PreviewSlotKeys { get; set; } = [];
}
