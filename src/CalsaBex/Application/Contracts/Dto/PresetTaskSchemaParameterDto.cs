/*
 * Declares one input parameter of a creation schema: key, origin, producer and value type, a
 * required flag, label and hint, fixed options and alias keys.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaParameterDto
{
    [Id(0)] public string Key { get; set; } = string.Empty;
    [Id(1)] public string Origin { get; set; } = string.Empty;
    [Id(2)] public string Producer { get; set; } = string.Empty;
    [Id(3)] public string ValueType { get; set; } = string.Empty;
    [Id(4)] public bool Required { get; set; }
    [Id(5)] public string Label { get; set; } = string.Empty;
    [Id(6)] public string Hint { get; set; } = string.Empty;
    [Id(7)] public List<PresetTaskFieldOptionDto> Options { get; set; } = [];
    [Id(8)] public List<PresetTaskSchemaAliasDto> Aliases { get; set; } = [];
}
