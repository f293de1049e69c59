/*
 * Per-item requirement check results, an AllPassed flag stored alongside them, and the preset task
 * id checked.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskRequirementCheckResponseDto
{
    [Id(0)] public string? PresetTaskId { get; set; }
    [Id(1)] public bool AllPassed { get; set; }
    [Id(2)] public List<PresetTaskRequirementCheckItemDto> Requirements { get; set; } = [];
}
