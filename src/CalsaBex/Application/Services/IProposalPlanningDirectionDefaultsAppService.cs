/*
 * Application service that gets and updates proposal planning direction defaults. Update takes a
 * full DTO and returns one, asynchronously.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services
{
    public interface IProposalPlanningDirectionDefaultsAppService
    {
        Task<ProposalPlanningDirectionDefaultsDto> GetAsync(CancellationToken cancellationToken = default);

        Task<ProposalPlanningDirectionDefaultsDto> UpdateAsync(
            ProposalPlanningDirectionDefaultsDto input,
            CancellationToken cancellationToken = default);
    }
}
