/*
 * Reads token data from a Magpie connection. ReadAsync and ReadUsageAsync return the same usage
 * result type, while ReadQuotasAsync returns quota results; each call takes the connection and an
 * optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface ITokenMonitorMagpieReader
{
    Task<TokenMonitorUsageReadResult> ReadAsync(
        MagpieConnection connection,
        CancellationToken cancellationToken = default);

    Task<TokenMonitorUsageReadResult> ReadUsageAsync(
        MagpieConnection connection,
        CancellationToken cancellationToken = default);

    Task<TokenMonitorQuotaReadResult> ReadQuotasAsync(
        MagpieConnection connection,
        CancellationToken cancellationToken = default);
}
