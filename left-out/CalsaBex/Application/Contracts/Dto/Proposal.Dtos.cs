/*
 * Orleans-serializable carriers for a proposal optimization: a result with the optimized texts,
 * scenario settings and validation, wrapped in a response with a summary and optional correlation
 * id.
 */
using System.ComponentModel.DataAnnotations;
using Orleans;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalOptimizationBundleResultDto
{
    /// <summary>
    /// Orleans matches serialized members by these Id numbers, so renumbering breaks already
    /// serialized data.
    /// </summary>
    [Id(0)]
    public string OptimizedTitle { get; set; } = null!;

    [Id(1)]
    public string OptimizedProposalMarkdown { get; set; } = null!;

    [Id(2)]
    public string? OptimizedProposalName { get; set; }

    [Id(3)]
    public string? OptimizedDescription { get; set; }

    [Id(5)]
    public ProposalOptimizationScenarioSettingsDto ScenarioSettings { get; set; } = null!;

    [Id(6)]
    public ProposalOptimizationBundleValidationResultDto Validation { get; set; } = null!;

    [Id(7)]
    public string? RawResponse { get; set; }
}

[GenerateSerializer]
public class ProposalOptimizationBundleResponseDto
{
    /// <summary>
    /// The null! initializer only silences nullable warnings, so the producer must set these.
    /// </summary>
    [Id(0)]
    public ProposalOptimizationBundleResultDto Result { get; set; } = null!;

    [Id(1)]
    public ProposalOptimizationBundleSummaryDto Summary { get; set; } = null!;

    [Id(2)]
    public string? CorrelationId { get; set; }
}
