using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// A named group of prompt files from the prompt index; Prompts holds file names.
/// </summary>
[GenerateSerializer]
public class ProjectPromptCollectionDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string? Description { get; set; }
    [Id(3)] public List<string> Prompts { get; set; } = [];
}
