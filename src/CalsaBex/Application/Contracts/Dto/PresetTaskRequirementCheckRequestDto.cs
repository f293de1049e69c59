/*
 * Asks for a requirement check; the preset task id may be null.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskRequirementCheckRequestDto
{
    [Id(0)] public string? PresetTaskId { get; set; }
}
