/*
 * A command as declared in a creation schema; unlike PresetTaskCommandDto it has no skill, docs
 * slug or prelude template.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaCommandDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string GroupId { get; set; } = string.Empty;
    [Id(2)] public string Label { get; set; } = string.Empty;
    [Id(3)] public string? Description { get; set; }
    [Id(4)] public string Url { get; set; } = string.Empty;
}
