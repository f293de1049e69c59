using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StageHeroSelectionDto
{
    [Id(0)] public string HeroId { get; set; } = string.Empty;
    [Id(1)] public string ScriptKey { get; set; } = string.Empty;
    [Id(2)] public string SelectionSource { get; set; } = string.Empty;
    [Id(3)] public string StageKey { get; set; } = string.Empty;
    [Id(4)] public string? ScenarioName { get; set; }
    [Id(5)] public string HeroName { get; set; } = string.Empty;
    [Id(6)] public string? HeroIcon { get; set; }
    [Id(7)] public string ExecutorType { get; set; } = string.Empty;
    [Id(8)] public bool UsedFallback { get; set; }
    [Id(9)] public DateTime SelectedAt { get; set; }
}
