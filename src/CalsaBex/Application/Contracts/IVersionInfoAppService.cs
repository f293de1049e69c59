/*
 * Declares fetching version information, with no arguments or cancellation token.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IVersionInfoAppService
{
    Task<VersionInfoDto> GetVersionInfoAsync();
}
