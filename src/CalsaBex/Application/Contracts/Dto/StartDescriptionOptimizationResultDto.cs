/*
 * Reports the task id of a description optimization, whether one was already in progress, and an
 * optional error code.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StartDescriptionOptimizationResultDto
{
    [Id(0)] public string TaskId { get; set; } = string.Empty;
    [Id(1)] public bool AlreadyInProgress { get; set; }
    [Id(2)] public string? ErrorCode { get; set; }
}
