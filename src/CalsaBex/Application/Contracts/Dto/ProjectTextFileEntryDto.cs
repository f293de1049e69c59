/*
 * One entry of a project text file listing: name, relative path, kind, and optional size and
 * modification time.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectTextFileEntryDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string RelativePath { get; set; } = string.Empty;
    [Id(2)] public string Kind { get; set; } = string.Empty;
    [Id(3)] public long? Size { get; set; }
    [Id(4)] public DateTimeOffset? ModifiedAt { get; set; }
}
