using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalPlanningDirectionDefaultsValidationErrorResponseDto
{
    [Id(0)] public ProposalPlanningDirectionDefaultsValidationErrorDto Error { get; set; }
    [Id(1)] public List<string> Errors { get; set; } = [];
}
