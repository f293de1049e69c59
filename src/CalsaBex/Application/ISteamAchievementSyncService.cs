/*
 * Declares asynchronous syncing of achievements with Steam: a sync of completed achievements,
 * queuing one local achievement by id, and a sync chosen by a mode string that returns a result
 * DTO.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public interface ISteamAchievementSyncService
{
    Task SyncCompletedAchievementsAsync(CancellationToken cancellationToken = default);
    Task QueueAchievementSyncAsync(string localAchievementId, CancellationToken cancellationToken = default);
    Task<SteamSyncResultDto> SyncAsync(string mode, CancellationToken cancellationToken = default);
}
