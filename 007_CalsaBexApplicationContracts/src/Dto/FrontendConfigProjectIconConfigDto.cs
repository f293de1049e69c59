using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigProjectIconConfigDto
{
    [Id(0)] public string DefaultIconMode { get; set; } = string.Empty;
    [Id(1)] public List<ProjectDto> Projects { get; set; } = [];
    [Id(2)] public List<string> ExtraProperties { get; set; } = [];
}
