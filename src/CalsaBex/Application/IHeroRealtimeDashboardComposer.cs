/*
 * Declares one asynchronous build of a realtime hero dashboard DTO that takes an integer limit and
 * optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public interface IHeroRealtimeDashboardComposer
{
    Task<HeroRealtimeDashboardDto> GetRealtimeDashboardAsync(
        int limit,
        CancellationToken cancellationToken = default);
}
