using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DeletePromptRequest
{
    [Id(0)] public string ProjectId { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public bool HasExpectedHash { get; set; }
    [Id(3)] public string ExpectedHash { get; set; } = string.Empty;
}
