using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigSessionSortRuleDto
{
    [Id(0)] public List<string> Series { get; set; } = [];
    [Id(1)] public string Direction { get; set; } = string.Empty;
}
