using CalsaBex.Application.Contracts.Dto;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Result of a conversation title optimization. An empty title means the model gave no usable
/// candidate; ScenarioSettings carries the settings the optimization ran with.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.OptimizedTitleResponseDto")]
public sealed class OptimizedTitleResponseDto
{
    [Id(0)] public string? OptimizedTitle { get; set; }
    [Id(1)] public ProposalOptimizationScenarioSettingsDto? ScenarioSettings { get; set; }
}
