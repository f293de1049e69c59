/*
 * Pairs a legacy value with a binding and a diagnostic code, each defaulting to empty.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskCompatibilityDto
{
    [Id(0)] public string Legacy { get; set; } = string.Empty;
    [Id(1)] public string Binding { get; set; } = string.Empty;
    [Id(2)] public string DiagnosticCode { get; set; } = string.Empty;
}
