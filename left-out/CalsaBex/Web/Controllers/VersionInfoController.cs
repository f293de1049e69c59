/*
 * Exposes a GET endpoint at api/app/version-info that returns the version information provided by
 * the injected service. On failure, it logs the exception and rethrows it, leaving the error
 * response to the request pipeline.
 */
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// 版本信息 API 控制器
/// 提供应用版本信息查询功能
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
    /// 获取应用版本信息
    /// </summary>
    /// <returns>包含 Web 和 Codex 版本信息的响应</returns>
    [HttpGet]
    [ProducesResponseType(typeof(VersionInfoDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<VersionInfoDto> GetVersionInfo()
    {
        try
        {
            var versionInfo = await _versionService.GetVersionInfoAsync();
            return versionInfo;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve version information");
            // A bare throw keeps the original stack trace, and the caller receives no
            // VersionInfoDto.
            throw;
        }
    }
}
