/*
 * Reads token usage for one local calendar day, passed as a DateOnly, returning the shared usage
 * result type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface ITokenMonitorTokscaleReader
{
    Task<TokenMonitorUsageReadResult> ReadAsync(
        DateOnly localDate,
        CancellationToken cancellationToken = default);
}
