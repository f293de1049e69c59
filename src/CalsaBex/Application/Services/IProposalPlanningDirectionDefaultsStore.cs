/*
 * Persistence for proposal planning direction defaults. It loads the configuration and saves a
 * full configuration DTO, which returns a DTO, asynchronously.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services
{
    public interface IProposalPlanningDirectionDefaultsStore
    {
        Task<ProposalPlanningDirectionDefaultsDto> LoadAsync(CancellationToken cancellationToken = default);

        Task<ProposalPlanningDirectionDefaultsDto> SaveAsync(
            ProposalPlanningDirectionDefaultsDto configuration,
            CancellationToken cancellationToken = default);
    }
}
