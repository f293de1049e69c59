/*
 * Runs a system reset described by a request DTO and reports its outcome in a result DTO.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto.DataManagement;

namespace CalsaBex.Application.Services;

public interface ISystemResetAppService
{
    Task<SystemResetResultDto> ResetAsync(
        SystemResetRequestDto request, CancellationToken cancellationToken = default);
}
