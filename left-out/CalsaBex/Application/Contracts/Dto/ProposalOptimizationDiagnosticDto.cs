/*
 * Carries a single diagnostic entry: a code, a free-form severity string, a message and the field
 * it concerns.
 */
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalOptimizationDiagnosticDto
{
    [Id(0)] public string Code { get; set; }
    [Id(1)] public string Severity { get; set; }
    [Id(2)] public string Message { get; set; }
    [Id(3)] public string Field { get; set; }
}
