using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigProjectIconConfigDto
{
    [Id(0)] public string DefaultIconMode { get; set; } = string.Empty;
    [Id(1)] public List<ProjectDto> Projects { get; set; } = [];
    [Id(2)] public List<string> SelectedProjectIds { get; set; } = [];
    [Id(3)] public int ScopeMode { get; set; }
    [Id(4)] public List<string> LineComments { get; set; } = [];
    [Id(5)] public List<string> FileComments { get; set; } = [];
    [Id(6)] public string LastModified { get; set; } = string.Empty;
}
