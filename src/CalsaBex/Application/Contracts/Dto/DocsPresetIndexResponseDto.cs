namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The docs preset index (index.json): each preset names the {presetType}/{providerFileName}
/// document that GetProviderPresetAsync fetches.
/// </summary>
[GenerateSerializer]
public class DocsPresetIndexResponseDto
{
    [Id(0)] public List<DocsPresetIndexEntryDto> Presets { get; set; } = [];
}

[GenerateSerializer]
public class DocsPresetIndexEntryDto
{
    [Id(0)] public string PresetType { get; set; } = string.Empty;
    [Id(1)] public string ProviderFileName { get; set; } = string.Empty;
    [Id(2)] public string Name { get; set; } = string.Empty;
}
