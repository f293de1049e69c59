using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigQuickActionsDto
{
    [Id(0)] public List<FrontendConfigPostStateActionCatalogActionDto> Actions { get; set; } = [];
    [Id(1)] public string Version { get; set; } = string.Empty;
    [Id(2)] public DateTime LastUpdated { get; set; }
    [Id(3)] public bool GlobalEnabled { get; set; }
    [Id(4)] public List<ProjectDto> Projects { get; set; } = [];
    [Id(5)] public string DefaultIconMode { get; set; } = string.Empty;
    [Id(6)] public List<string> LineComments { get; set; } = [];
    [Id(7)] public List<string> FileComments { get; set; } = [];
    [Id(8)] public string LastModified { get; set; } = string.Empty;
}
