/*
 * The outcome of checking one requirement: its type and name, whether it passed, a message, and
 * any diagnostics.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskRequirementCheckItemDto
{
    [Id(0)] public string Type { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public bool Passed { get; set; }
    [Id(3)] public string Message { get; set; } = string.Empty;
    [Id(4)] public List<PresetTaskRequirementCheckDiagnosticDto> Diagnostics { get; set; } = [];
}
