/*
 * Usage reader with no connection or date argument; Reset is a synchronous call with no arguments
 * or result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface ITokenMonitorUsageReader
{
    Task<TokenMonitorUsageReadResult> ReadAsync(CancellationToken cancellationToken = default);

    void Reset();
}
