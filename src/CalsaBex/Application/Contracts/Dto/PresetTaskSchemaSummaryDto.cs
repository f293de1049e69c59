/*
 * A listing entry for a preset task schema: identity, group, source kind, version, title and
 * description, with target, command and parameter counts stored as numbers rather than computed
 * here.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaSummaryDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string GroupId { get; set; } = string.Empty;
    [Id(2)] public string SourceKind { get; set; } = string.Empty;
    [Id(3)] public string Version { get; set; } = string.Empty;
    [Id(4)] public string Title { get; set; } = string.Empty;
    [Id(5)] public string? Description { get; set; }
    [Id(6)] public int TargetCount { get; set; }
    [Id(7)] public int CommandCount { get; set; }
    [Id(8)] public int ParameterCount { get; set; }
}
