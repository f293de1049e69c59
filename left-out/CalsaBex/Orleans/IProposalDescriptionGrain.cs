using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Provides proposal description optimization operations.
/// </summary>
public interface IProposalDescriptionGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// Optimizes the description fields for a proposal workflow bundle.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="request">The optimization request.</param>
    /// <param name="mainBranch">The main branch name.</param>
    /// <param name="workingBranch">The working branch name.</param>
    /// <returns>The optimized proposal description bundle.</returns>
    [ResponseTimeout("02:00:00")]
    Task<ProposalOptimizationBundleResponseDto> OptimizeProposalBundleAsync(
        SessionId sessionId,
        ProposalOptimizationBundleRequestDto request,
        string? mainBranch,
        string? workingBranch);
}
