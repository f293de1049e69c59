/*
 * Holds proposal-optimization word-cloud data as Orleans-serializable classes: a context for one
 * project key groups term entries that carry counts with canonical terms, repository and
 * negative-pattern hints and diagnostics, and a keyword result describes one term's focus and
 * hints.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.ProposalOptimizationWordCloudContextDto")]
public sealed class ProposalOptimizationWordCloudContextDto
{
    /// <summary>
    /// Strings default to empty and each list to a new empty list, so a fresh context never exposes
    /// null for them.
    /// </summary>
    [Id(0)] public string ProjectKey { get; set; } = string.Empty;
    [Id(1)] public List<ProposalOptimizationWordCloudEntryDto> HighFrequencyTerms { get; set; } = new();
    [Id(2)] public List<string> CanonicalTerms { get; set; } = new();
    [Id(3)] public List<string> RepositoryHints { get; set; } = new();
    [Id(4)] public List<string> NegativePatternHints { get; set; } = new();
    [Id(5)] public List<ProposalOptimizationDiagnosticDto> Diagnostics { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.ProposalOptimizationKeywordResultDto")]
public sealed class ProposalOptimizationKeywordResultDto
{
    [Id(0)] public string Term { get; set; } = string.Empty;
    [Id(1)] public string? CanonicalTerm { get; set; }
    /// <summary>
    /// FocusState is free text defaulting to "secondary"; no enum or check limits its values.
    /// </summary>
    [Id(2)] public string FocusState { get; set; } = "secondary";
    [Id(3)] public string? ClassicPhrasing { get; set; }
    [Id(4)] public string? CorrectionHint { get; set; }
    [Id(5)] public string? ConceptHint { get; set; }
}

/// <summary>
/// A frequent term plus contextual hints.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.ProposalOptimizationWordCloudEntryDto")]
public sealed class ProposalOptimizationWordCloudEntryDto
{
    /// <summary>
    /// Uses the same member names as the keyword result, but Id 1 here is Frequency where the
    /// result has CanonicalTerm, so the two are not interchangeable on the wire.
    /// </summary>
    [Id(0)] public string Term { get; set; } = string.Empty;
    [Id(1)] public int Frequency { get; set; }
    [Id(2)] public string FocusState { get; set; } = "secondary";
    [Id(3)] public string? ClassicPhrasing { get; set; }
    [Id(4)] public string? CorrectionHint { get; set; }
    [Id(5)] public string? ConceptHint { get; set; }
}
