using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SavePromptCollectionsRequest
{
    [Id(0)] public string ProjectId { get; set; } = string.Empty;
    [Id(1)] public string Body { get; set; } = string.Empty;
}
