/*
 * A preset task requirement with a type, a single Name and a list of Names.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskRequirementDto
{
    [Id(0)] public string Type { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public List<string> Names { get; set; } = [];
}
