using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
[AutoConstructor]
public partial class SystemInfoController : ControllerBase
{
    /// <summary>
    /// Populated by the AutoConstructor-generated constructor.
    /// </summary>
    private readonly IHeroAppService _heroAppService;


    /// <summary>
    /// Get auxiliary UI configuration for the current user.
    /// Returns configuration that affects optional UI and guidance surfaces.
    /// </summary>
    [HttpGet("hero-settings")]
    [ProducesResponseType(typeof(HeroSystemSettingsDto), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<HeroSystemSettingsDto>> GetHeroSettings(
        CancellationToken cancellationToken = default)
    {
        // The settings come straight from the app service; no defaulting or error mapping happens
        // here.
        var settings = await _heroAppService.GetHeroSystemSettingsAsync(cancellationToken);
        return Ok(settings);
    }
}
