/*
 * Declares asynchronous calls to unlock one achievement by its Steam achievement id and to read
 * the player's achievements as a read-only list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application;

public interface ISteamPlatformClient
{
    Task UnlockAchievementAsync(string steamAchievementId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<SteamRemoteAchievement>> GetPlayerAchievementsAsync(CancellationToken cancellationToken = default);
}
