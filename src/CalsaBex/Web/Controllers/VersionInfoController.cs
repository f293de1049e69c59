using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Controller for retrieving application version information
/// </summary>
[Route("api/app/version-info")]
public class VersionInfoController : AbpControllerBase
{
    private readonly IVersionInfoAppService _versionService;

    public VersionInfoController(IVersionInfoAppService versionService)
    {
        _versionService = versionService;
    }

    /// <summary>
    /// Gets the current version information
    /// </summary>
    /// <returns>Version information</returns>
    /// <response code="200">Returns the version information</response>
    /// <response code="500">Internal server error</response>
    [HttpGet]
    [ProducesResponseType(typeof(VersionInfoDto), 200)]
    [ProducesResponseType(500)]
    public async Task<VersionInfoDto> GetVersionInfo()
    {
        try
        {
            // The exception is logged and then rethrown rather than turned into a response, so the
            // framework's own exception handling decides the 500 body.
            return await _versionService.GetVersionInfoAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve version information");
            // A bare throw keeps the original stack trace.
            throw;
        }
    }
}
