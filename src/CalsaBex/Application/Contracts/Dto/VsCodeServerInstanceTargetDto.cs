/*
 * Describes an instance target by its kind and a path for display.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VsCodeServerInstanceTargetDto
{
    [Id(0)] public string Kind { get; set; } = string.Empty;
    [Id(1)] public string DisplayPath { get; set; } = string.Empty;
}
