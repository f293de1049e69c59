/*
 * Reads token data from a HostHub connection in two forms: usage results through ReadAsync and
 * stats through ReadStatsAsync. The connection is passed on each call.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface ITokenMonitorHostHubReader
{
    Task<TokenMonitorUsageReadResult> ReadAsync(
        HostHubConnection connection,
        CancellationToken cancellationToken = default);

    Task<TokenMonitorHostHubStatsResult> ReadStatsAsync(
        HostHubConnection connection,
        CancellationToken cancellationToken = default);
}
