using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalPlanningDirectionDefaultsValidationErrorResponseDto
{
    [Id(0)] public ErrorDto Error { get; set; }
    [Id(1)] public List<string> Errors { get; set; } = [];
}
