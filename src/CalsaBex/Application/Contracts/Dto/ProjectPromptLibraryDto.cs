using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The prompt files of a project's prompt folder. Collections and MissingFromDisk are filled only
/// when the index file could be read (IndexState "ok").
/// </summary>
[GenerateSerializer]
public class ProjectPromptLibraryDto
{
    [Id(0)] public string Folder { get; set; } = string.Empty;
    [Id(1)] public bool Exists { get; set; }
    [Id(2)] public bool Truncated { get; set; }
    [Id(3)] public string IndexState { get; set; } = string.Empty;
    [Id(4)] public string? IndexError { get; set; }
    [Id(5)] public string IndexHash { get; set; } = string.Empty;
    [Id(6)] public List<ProjectPromptCollectionDto> Collections { get; set; } = [];
    [Id(7)] public List<string> MissingFromDisk { get; set; } = [];
    [Id(8)] public List<ProjectPromptDto> Prompts { get; set; } = [];
}
