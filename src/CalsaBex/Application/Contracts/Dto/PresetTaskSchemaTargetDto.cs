/*
 * One target a schema can act on: kind, selection mode, required flag, allowed access types, scope
 * source, and the request keys under which the target and its scope are sent.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaTargetDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Kind { get; set; } = string.Empty;
    [Id(2)] public string SelectionMode { get; set; } = string.Empty;
    [Id(3)] public bool Required { get; set; }
    [Id(4)] public List<string> AllowedAccessTypes { get; set; } = [];
    [Id(5)] public string ScopeSource { get; set; } = string.Empty;
    [Id(6)] public string RequestKey { get; set; } = string.Empty;
    [Id(7)] public string ScopeRequestKey { get; set; } = string.Empty;
}
