using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

#region Proposal Skill Compatibility Types

/// <summary>
/// Represents cluster-safe execution options for proposal execute requests.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.ExecuteProposalOperationOptions")]
public record ExecuteProposalOperationOptions
{
    /// <summary>
    /// Gets the current repository hero identifier used by detach impact evaluation.
    /// </summary>
    [Id(0)]
    public string? HeroId { get; init; }
}

/// <summary>
/// Represents cluster-safe archive options for proposal archival requests.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.ArchiveProposalOperationOptions")]
public record ArchiveProposalOperationOptions
{
    /// <summary>
    /// Gets the current repository hero identifier used by detach impact evaluation.
    /// </summary>
    [Id(0)]
    public string? HeroId { get; init; }
}
#endregion
