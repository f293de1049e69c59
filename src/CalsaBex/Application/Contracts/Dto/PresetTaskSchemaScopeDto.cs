/*
 * Lists the targets a schema can act on and the target type used by default.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaScopeDto
{
    [Id(0)] public string DefaultTargetType { get; set; } = string.Empty;
    [Id(1)] public List<PresetTaskSchemaTargetDto> Targets { get; set; } = [];
}
