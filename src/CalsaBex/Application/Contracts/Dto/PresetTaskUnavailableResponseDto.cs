/*
 * Reports a preset task as unavailable, with an optional error and plugin diagnostics.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskUnavailableResponseDto
{
    [Id(0)] public string? Error { get; set; }
    [Id(1)] public List<PresetTaskPluginDiagnosticDto> Diagnostics { get; set; } = [];
}
