/*
 * A top-level error message with the list of field validation errors behind it.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalPlanningDirectionDefaultsValidationErrorResponseDto
{
    [Id(0)] public string Error { get; set; } = string.Empty;
    [Id(1)] public List<ProposalPlanningDirectionDefaultsValidationErrorDto> Errors { get; set; } = [];
}
