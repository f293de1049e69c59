/*
 * Exposes license queries: the concurrent-session cap, a validity flag and full license details,
 * none taking a cancellation token.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.LicenseClients;

public interface ILicenseService
{
    Task<int> GetMaxConcurrentSessionsAsync();

    Task<bool> HasValidLicenseAsync();

    Task<LicenseInfoDto> GetLicenseInfoAsync();
}
