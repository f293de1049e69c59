namespace CalsaBex.Application.Contracts.Dto;

/// <summary>One provider's docs preset ({presetType}/{providerFileName}): its name and content.</summary>
[GenerateSerializer]
public class DocsProviderPresetResponseDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string Content { get; set; } = string.Empty;
}
