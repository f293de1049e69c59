/*
 * Holds a bundle validation outcome, a validity flag and diagnostics, serialized by Orleans by its
 * Id numbers.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalOptimizationBundleValidationResultDto
{
    [Id(0)]
    public bool IsValid { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    [Id(1)]
    public List<ProposalOptimizationDiagnosticDto> Diagnostics { get; set; } = new();
}
