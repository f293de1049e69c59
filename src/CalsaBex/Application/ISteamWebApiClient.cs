/*
 * Declares one asynchronous read of player achievements that takes the effective Steam
 * configuration explicitly on each call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application;

public interface ISteamWebApiClient
{
    Task<IReadOnlyList<SteamRemoteAchievement>> GetPlayerAchievementsAsync(SteamEffectiveConfiguration configuration, CancellationToken cancellationToken = default);
}
