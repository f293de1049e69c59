/*
 * Declares an ABP service that lists Steam achievements, updates the Steam configuration and runs
 * a sync from a request. Each call takes an optional cancellation token.
 */
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Contracts;

public interface ISteamAppService : IApplicationService
{
    Task<SteamAchievementListResponseDto> ListAchievementsAsync(CancellationToken cancellationToken = default);

    Task<SteamConfigDto> UpdateConfigAsync(
        UpdateSteamConfigRequestDto input,
        CancellationToken cancellationToken = default);

    Task<SteamSyncResultDto> SyncAsync(
        SteamSyncRequestDto input,
        CancellationToken cancellationToken = default);
}
