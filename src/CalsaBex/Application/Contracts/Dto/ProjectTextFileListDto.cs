/*
 * The entries found under one path of a project.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectTextFileListDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public List<ProjectTextFileEntryDto> Entries { get; set; } = [];
}
