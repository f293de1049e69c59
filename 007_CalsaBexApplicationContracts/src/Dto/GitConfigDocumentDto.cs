using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigDocumentDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public string? Monitoring { get; set; }
    [Id(2)] public List<GitConfigProfileDto> Profiles { get; set; } = [];
    [Id(3)] public string? AiCommit { get; set; }
}
