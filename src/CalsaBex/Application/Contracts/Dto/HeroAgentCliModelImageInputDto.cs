namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Whether one model of an agent CLI accepts images: Input is "image" or "text_only".
/// </summary>
[GenerateSerializer]
public class HeroAgentCliModelImageInputDto
{
    [Id(0)] public string Provider { get; set; } = string.Empty;
    [Id(1)] public string ModelId { get; set; } = string.Empty;
    [Id(2)] public string Input { get; set; } = string.Empty;
    [Id(3)] public string? ReasonCode { get; set; }
}
