using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetProjectTextFilesRequest
{
    [Id(0)] public string ProjectId { get; set; } = string.Empty;
    [Id(1)] public bool HasPath { get; set; }
    [Id(2)] public string Path { get; set; } = string.Empty;
    [Id(3)] public string FileName { get; set; } = string.Empty;
    [Id(4)] public string Body { get; set; } = string.Empty;
    [Id(5)] public bool HasExpectedHash { get; set; }
    [Id(6)] public string ExpectedHash { get; set; } = string.Empty;
}
