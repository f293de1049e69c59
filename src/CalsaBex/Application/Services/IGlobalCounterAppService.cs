/*
 * Reads a snapshot of global counters, cancellable through the optional token.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IGlobalCounterAppService
{
    Task<GlobalCounterSnapshotDto> GetSnapshotAsync(CancellationToken cancellationToken = default);
}
