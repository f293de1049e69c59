/*
 * Names the schema version, strategy and extension point for running a preset task, each
 * defaulting to empty.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskExecutionDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public string Strategy { get; set; } = string.Empty;
    [Id(2)] public string ExtensionPoint { get; set; } = string.Empty;
}
