using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigSessionSortingDto
{
    [Id(0)] public string Mode { get; set; } = string.Empty;
    [Id(1)] public List<FrontendConfigSessionSortRuleDto> SortRules { get; set; } = [];
    [Id(2)] public List<string> ExtraProperties { get; set; } = [];
}
