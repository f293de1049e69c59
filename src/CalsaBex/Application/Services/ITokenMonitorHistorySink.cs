/*
 * Persists one history sample asynchronously; here the cancellation token is required and has no
 * default.
 */
using CalsaBex.Orleans;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface ITokenMonitorHistorySink
{
    Task RecordAsync(TokenMonitorHistorySampleRecord sample, CancellationToken cancellationToken);
}
