/*
 * Describes the creation request: its method and path, the field names carrying the preset task id
 * and locale, and the names of required fields.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaRequestDto
{
    [Id(0)] public string Method { get; set; } = string.Empty;
    [Id(1)] public string Path { get; set; } = string.Empty;
    [Id(2)] public string PresetTaskIdField { get; set; } = string.Empty;
    [Id(3)] public string LocaleField { get; set; } = string.Empty;
    [Id(4)] public List<string> RequiredFields { get; set; } = [];
}
