/*
 * Serializable shapes for a system reset: a request carrying a confirmation string, and a result
 * with overall Success and RestartRecommended flags plus one entry per reset target.
 */
using System.Collections.Generic;
namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// Outcome of one reset target: its name, kind, status, count and message.
/// </summary>
[GenerateSerializer]
public class SystemResetTargetResultDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string Kind { get; set; } = string.Empty;
    [Id(2)] public string Status { get; set; } = string.Empty;
    [Id(3)] public int Count { get; set; }
    [Id(4)] public string Message { get; set; } = string.Empty;
}

[GenerateSerializer]
public class SystemResetResultDto
{
    [Id(0)] public bool Success { get; set; }
    [Id(1)] public bool RestartRecommended { get; set; }
    /// <summary>
    /// Targets starts as an empty list, not null, when nothing sets it.
    /// </summary>
    [Id(2)] public List<SystemResetTargetResultDto> Targets { get; set; } = [];
}

[GenerateSerializer]
public class SystemResetRequestDto
{
    /// <summary>
    /// Confirmation defaults to an empty string.
    /// </summary>
    [Id(0)] public string Confirmation { get; set; } = string.Empty;
}
