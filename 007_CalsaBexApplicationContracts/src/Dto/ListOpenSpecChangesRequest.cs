using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ListOpenSpecChangesRequest
{
    [Id(0)] public bool HasProjectId { get; set; }
    [Id(1)] public string ProjectId { get; set; } = string.Empty;
    [Id(2)] public bool HasProjectPath { get; set; }
    [Id(3)] public string ProjectPath { get; set; } = string.Empty;
    [Id(4)] public bool IncludeArchived { get; set; }
}
