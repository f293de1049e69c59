/*
 * Declares reading system information. canLaunchHostPaths defaults to true when the caller leaves
 * it out.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ISystemInfoAppService
{
    Task<SystemInfoDto> GetSystemInfoAsync(
        bool canLaunchHostPaths = true,
        CancellationToken cancellationToken = default);
}
