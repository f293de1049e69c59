using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class OptimizedTitleResponseDto
{
    [Id(0)] public string OptimizedTitle { get; set; } = string.Empty;
    [Id(1)] public List<string> ScenarioSettings { get; set; } = [];
}
