using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetProjectTextFilesRequest
{
    [Id(0)] public string ProjectId { get; set; } = string.Empty;
    [Id(1)] public bool HasPath { get; set; }
    [Id(2)] public string Path { get; set; } = string.Empty;
}
