/*
 * Declares the proposal steps for a session: optimize, generate, execute, archive and complete.
 * Per project, it declares listing, counting, reading and importing unlinked OpenSpec changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts;

public interface ISessionProposalAppService
{
    /// <summary>
    /// correlationId is optional and defaults to null.
    /// </summary>
    Task<ProposalOptimizationBundleResponseDto> OptimizeProposal(
        Guid sessionId,
        OptimizeProposalRequest request,
        string? correlationId = null);

    Task<SimpleMessageResponseDto> GenerateProposal(
        Guid sessionId,
        GenerateProposalRequestDto request);

    Task<SessionResponseDto> ArchiveSession(Guid sessionId, ArchiveSessionRequestDto request);

    Task<SimpleMessageResponseDto> ExecuteProposal(
        Guid sessionId,
        ExecuteProposalRequestDto request);

    Task<SessionResponseDto> CompleteSession(Guid sessionId);

    Task<UnlinkedOpenSpecChangesListResponseDto> ListUnlinkedOpenSpecChanges(Guid projectId);

    Task<UnlinkedOpenSpecChangeCountDto> CountUnlinkedOpenSpecChanges(Guid projectId);

    /// <summary>
    /// A single file is addressed by project id, change name and a file path within that change.
    /// </summary>
    Task<UnlinkedOpenSpecChangeFileDto> GetUnlinkedOpenSpecChangeFile(Guid projectId, string changeName, string filePath);

    /// <summary>
    /// Imports a batch of changes by name in a single call.
    /// </summary>
    Task<ImportOpenSpecChangesResultDto> ImportOpenSpecChanges(
        Guid projectId,
        IReadOnlyList<string> changeNames);
}
