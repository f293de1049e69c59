/*
 * Identifies an optimization task by task id, status and session id, all held as plain strings.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class OptimizationTaskResponseDto
{
    [Id(0)] public string TaskId { get; set; } = string.Empty;
    [Id(1)] public string Status { get; set; } = string.Empty;
    [Id(2)] public string SessionId { get; set; } = string.Empty;
}
