using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigQuickActionsDto
{
    [Id(0)] public List<FrontendConfigPostStateActionCatalogActionDto> Actions { get; set; } = [];
    [Id(1)] public string Version { get; set; } = string.Empty;
    [Id(2)] public DateTime LastUpdated { get; set; }
    [Id(3)] public List<string> ExtraProperties { get; set; } = [];
}
