using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigSessionSortingDto
{
    [Id(0)] public string Mode { get; set; } = string.Empty;
    [Id(1)] public List<FrontendConfigSessionSortRuleDto> SortRules { get; set; } = [];
    [Id(2)] public DateTime LastUpdated { get; set; }
    [Id(3)] public List<FrontendConfigPostStateActionCatalogActionDto> Actions { get; set; } = [];
    [Id(4)] public string Version { get; set; } = string.Empty;
    [Id(5)] public bool GlobalEnabled { get; set; }
    [Id(6)] public List<ProjectDto> Projects { get; set; } = [];
    [Id(7)] public string DefaultIconMode { get; set; } = string.Empty;
    [Id(8)] public List<string> LineComments { get; set; } = [];
    [Id(9)] public List<string> FileComments { get; set; } = [];
    [Id(10)] public string LastModified { get; set; } = string.Empty;
}
