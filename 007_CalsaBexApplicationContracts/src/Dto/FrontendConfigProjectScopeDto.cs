using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigProjectScopeDto
{
    [Id(0)] public int ScopeMode { get; set; }
    [Id(1)] public List<string> SelectedProjectIds { get; set; } = [];
    [Id(2)] public List<string> ExtraProperties { get; set; } = [];
}
