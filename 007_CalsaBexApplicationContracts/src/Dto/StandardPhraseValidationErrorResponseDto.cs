using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StandardPhraseValidationErrorResponseDto
{
    [Id(0)] public StandardPhraseValidationErrorDto Error { get; set; }
    [Id(1)] public List<string> Errors { get; set; } = [];
}
