namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetVaultFilePreviewRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Path { get; set; } = string.Empty;
}
