/*
 * Exposes one GET route that returns the voice reminder plugin catalog from the catalog service
 * unchanged, passing on the request's cancellation token.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
[AutoConstructor]
public partial class NotificationController : AbpControllerBase
{
    private readonly IVoiceReminderCatalogService _voiceReminderCatalogService;

    [HttpGet("voice-reminder-plugins")]
    [ProducesResponseType(typeof(VoiceReminderCatalogDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<VoiceReminderCatalogDto>> GetVoiceReminderCatalogAsync(CancellationToken cancellationToken = default)
    {
        // There is no try/catch here, so any exception from the service propagates out of this
        // action.
        var result = await _voiceReminderCatalogService.GetCatalogAsync(cancellationToken);
        return Ok(result);
    }
}
