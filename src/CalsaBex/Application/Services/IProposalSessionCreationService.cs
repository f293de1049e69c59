/*
 * Declares how a proposal session is created from a CreateSessionRequest and returned as a
 * SessionResponseDto.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    /// <summary>
    /// Owner, origin and client origin default to null. clientOrigin and the planning flag come
    /// after the cancellation token, so callers must name them or pass the token first.
    /// </summary>
    public interface IProposalSessionCreationService
    {
        /// <summary>
        /// Set startPlanningAfterOptimization to start planning as soon as optimization finishes.
        /// </summary>
        Task<SessionResponseDto> CreateAsync(
            CreateSessionRequest request,
            Guid? ownerUserId = null,
            SessionOrigin? origin = null,
            CancellationToken cancellationToken = default,
            SessionClientOrigin? clientOrigin = null,
            bool startPlanningAfterOptimization = false);
    }
}
