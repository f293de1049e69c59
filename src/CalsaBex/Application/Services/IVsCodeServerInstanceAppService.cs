/*
 * Lists VS Code server instances as one response DTO and shuts down a single instance by its id.
 */
using CalsaBex.Application.Contracts.Dto;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface IVsCodeServerInstanceAppService
{
    Task<VsCodeServerInstancesResponseDto> ListAsync(CancellationToken cancellationToken = default);

    Task ShutdownAsync(string instanceId, CancellationToken cancellationToken = default);
}
