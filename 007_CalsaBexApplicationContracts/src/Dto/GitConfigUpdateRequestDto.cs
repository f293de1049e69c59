using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigUpdateRequestDto
{
    [Id(0)] public string Monitoring { get; set; } = string.Empty;
    [Id(1)] public List<GitConfigProfileDto> Profiles { get; set; } = [];
    [Id(2)] public string AiCommit { get; set; } = string.Empty;
}
