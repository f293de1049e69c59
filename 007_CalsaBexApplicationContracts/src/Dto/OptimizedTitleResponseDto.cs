namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class OptimizedTitleResponseDto
{
    [Id(0)] public string? OptimizedTitle { get; set; }
    [Id(1)] public ProposalOptimizationScenarioSettingsDto? ScenarioSettings { get; set; }
}
