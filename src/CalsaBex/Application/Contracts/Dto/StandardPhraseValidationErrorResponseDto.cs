/*
 * Carries an overall error string and the list of per-field validation errors behind it.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StandardPhraseValidationErrorResponseDto
{
    [Id(0)] public string Error { get; set; } = string.Empty;
    [Id(1)] public List<StandardPhraseValidationErrorDto> Errors { get; set; } = [];
}
