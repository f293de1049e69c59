/*
 * Pairs the field that failed validation with a message about the failure.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StandardPhraseValidationErrorDto
{
    [Id(0)] public string Field { get; set; } = string.Empty;
    [Id(1)] public string Message { get; set; } = string.Empty;
}
