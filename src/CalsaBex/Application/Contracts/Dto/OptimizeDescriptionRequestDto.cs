/*
 * A request to optimize a description, with flags for a default title and memory optimization and
 * an optional direction.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class OptimizeDescriptionRequestDto
{
    [Id(0)] public string? Description { get; set; }
    [Id(1)] public bool IsDefaultTitle { get; set; }
    [Id(2)] public bool EnableMemoryOptimization { get; set; }
    [Id(3)] public string? OptimizationDirection { get; set; }
}
