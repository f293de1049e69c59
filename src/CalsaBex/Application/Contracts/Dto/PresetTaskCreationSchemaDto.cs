/*
 * Describes how a task is created from a preset: identity, version and locale, the target scope,
 * optional command and scene sections, parameters, requirements, the request shape, and a JSON
 * input schema with an example.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskCreationSchemaDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Version { get; set; } = string.Empty;
    [Id(2)] public string Locale { get; set; } = string.Empty;
    [Id(3)] public string Title { get; set; } = string.Empty;
    [Id(4)] public string? Description { get; set; }
    [Id(5)] public PresetTaskSchemaScopeDto Scope { get; set; }
    [Id(6)] public PresetTaskSchemaCommandsDto? Commands { get; set; }
    [Id(7)] public List<PresetTaskSchemaParameterDto> Parameters { get; set; } = [];
    [Id(8)] public List<PresetTaskRequirementDto> Requirements { get; set; } = [];
    [Id(9)] public PresetTaskSchemaScenesDto? Scenes { get; set; }
    [Id(10)] public PresetTaskSchemaRequestDto Request { get; set; }
    /// <summary>
    /// Both JsonObject values start as empty objects rather than null.
    /// </summary>
    [Id(11)] public System.Text.Json.Nodes.JsonObject InputSchema { get; set; } = new();
    [Id(12)] public System.Text.Json.Nodes.JsonObject Example { get; set; } = new();
}
