using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetPromptLibraryRequest
{
    [Id(0)] public string ProjectId { get; set; } = string.Empty;
}
