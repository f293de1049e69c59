namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetVaultFilesRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public bool HasPath { get; set; }
    [Id(2)] public string Path { get; set; } = string.Empty;
}
