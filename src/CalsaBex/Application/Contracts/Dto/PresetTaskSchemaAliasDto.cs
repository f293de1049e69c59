/*
 * An alternative parameter key, flagged when it is deprecated.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaAliasDto
{
    [Id(0)] public string Key { get; set; } = string.Empty;
    [Id(1)] public bool Deprecated { get; set; }
}
