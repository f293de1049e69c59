/*
 * Serves the hero system settings read-only at api/SystemInfo/hero-settings, passing them straight
 * through from IHeroAppService.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// 系统信息控制器
/// </summary>
[ApiController]
[Route("api/[controller]")]
[AutoConstructor]
public partial class SystemInfoController : ControllerBase
{
    private readonly IHeroAppService _heroAppService;

    /// <summary>
    /// 获取业务智能体系统设置
    /// </summary>
    [HttpGet("hero-settings")]
    [ProducesResponseType(typeof(HeroSystemSettingsDto), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<HeroSystemSettingsDto>> GetHeroSettings(CancellationToken cancellationToken = default)
    {
        // The token defaults so the method can be called directly, and MVC binds it to the
        // request-aborted token.
        var settings = await _heroAppService.GetHeroSystemSettingsAsync(cancellationToken);
        return Ok(settings);
    }
}
