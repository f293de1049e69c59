/*
 * Declares asynchronous reading and saving of Steam configuration state; saving takes an update
 * object and returns the resulting state.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application;

public interface ISteamConfigurationStore
{
    Task<SteamConfigurationState> GetAsync(CancellationToken cancellationToken = default);
    Task<SteamConfigurationState> SaveAsync(SteamConfigurationUpdate update, CancellationToken cancellationToken = default);
}
