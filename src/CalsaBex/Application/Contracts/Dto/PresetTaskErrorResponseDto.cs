/*
 * Wraps a single error message, empty unless set.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskErrorResponseDto
{
    [Id(0)] public string Error { get; set; } = string.Empty;
}
