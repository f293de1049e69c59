/*
 * The scene section of a creation schema: provider name, default scene key and the registered
 * scenes.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaScenesDto
{
    [Id(0)] public string Provider { get; set; } = string.Empty;
    [Id(1)] public string DefaultSceneKey { get; set; } = string.Empty;
    [Id(2)] public List<PresetTaskSchemaSceneRegistrationDto> Registrations { get; set; } = [];
}
