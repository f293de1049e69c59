/*
 * Exposes HTTP endpoints under api/system/omniroute, and each one forwards to a single
 * OmniRouteSettingsService call and returns its result as a 200 JSON response. The controller
 * holds no state beyond the injected service and logger, so calls can come in any order. Each
 * action passes along the cancellation token that ASP.NET Core binds from the request. Any
 * exception is logged, and the client gets a 500 whose ErrorDto carries a fixed message rather
 * than the exception text. The only exception to that rule is TestConnection, which turns a
 * UserFriendlyException into a 400 that returns its message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/system/omniroute")]
[AutoConstructor]
public partial class OmniRouteController : AbpControllerBase
{
    /// <summary>
    /// Every action goes through this one service, so any change to its method signatures reaches
    /// all five endpoints.
    /// </summary>
    private readonly OmniRouteSettingsService _omniRouteSettingsService;
    private readonly ILogger<OmniRouteController> _logger;

    /// <summary>
    /// Returns the service's settings DTO unchanged.
    /// </summary>
    [HttpGet("settings")]
    [ProducesResponseType(typeof(OmniRouteSettingsResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OmniRouteSettingsResponseDto>> GetSettings(CancellationToken cancellationToken)
    {
        try
        {
            var result = await _omniRouteSettingsService.GetSettingsAsync(cancellationToken);
            return Ok(result);
        }
        catch (Exception exception)
        {
            // A cancelled request also ends up here, because OperationCanceledException derives
            // from Exception. It is then logged as an error and answered with the same 500.
            _logger.LogError(exception, "Failed to load OmniRoute settings.");
            return StatusCode(500, new ErrorDto
            {
                Error = "Failed to load OmniRoute settings."
            });
        }
    }

    /// <summary>
    /// The input is bound from the JSON request body, and the service decides whether it is valid.
    /// </summary>
    [HttpPost("test-connection")]
    [ProducesResponseType(typeof(OmniRouteConnectionTestResultDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OmniRouteConnectionTestResultDto>> TestConnection(
        [FromBody] TestOmniRouteConnectionDto input,
        CancellationToken cancellationToken)
    {
        try
        {
            var result = await _omniRouteSettingsService.TestConnectionAsync(input, cancellationToken);
            return Ok(result);
        }
        catch (Volo.Abp.UserFriendlyException exception)
        {
            // This catch must stay above the general one, because C# rejects a catch for a derived
            // type placed after its base. It is the only path in this controller where the
            // exception's own message reaches the caller, and it does so as a 400.
            _logger.LogWarning(exception, "Rejected invalid OmniRoute connection test request.");
            return BadRequest(new ErrorDto { Error = exception.Message });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to test OmniRoute connection.");
            return StatusCode(500, new ErrorDto
            {
                Error = "Failed to test OmniRoute connection."
            });
        }
    }

    /// <summary>
    /// forceRefresh is false when the query string leaves it out. For example, ?forceRefresh=true
    /// passes true to the service. The token comes first because optional parameters must come
    /// last.
    /// </summary>
    [HttpGet("status")]
    [ProducesResponseType(typeof(OmniRouteSettingsResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OmniRouteSettingsResponseDto>> GetStatusSummary(
        CancellationToken cancellationToken,
        [FromQuery] bool forceRefresh = false)
    {
        try
        {
            var result = await _omniRouteSettingsService.GetStatusSummaryAsync(forceRefresh, cancellationToken);
            return Ok(result);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to load OmniRoute status summary.");
            return StatusCode(500, new ErrorDto
            {
                Error = "Failed to load OmniRoute status summary."
            });
        }
    }

    /// <summary>
    /// Returns the same settings DTO type as the settings and status endpoints, built from whatever
    /// state ReconnectAsync reports.
    /// </summary>
    [HttpPost("reconnect")]
    [ProducesResponseType(typeof(OmniRouteSettingsResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OmniRouteSettingsResponseDto>> Reconnect(CancellationToken cancellationToken)
    {
        try
        {
            var result = await _omniRouteSettingsService.ReconnectAsync(cancellationToken);
            return Ok(result);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to reconnect OmniRoute runtime.");
            return StatusCode(500, new ErrorDto
            {
                Error = "Failed to reconnect OmniRoute runtime."
            });
        }
    }

    /// <summary>
    /// Unlike the other actions, this one returns the model catalog status DTO rather than the
    /// settings DTO.
    /// </summary>
    [HttpPost("refresh-models")]
    [ProducesResponseType(typeof(OmniRouteModelCatalogStatusDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OmniRouteModelCatalogStatusDto>> RefreshModels(CancellationToken cancellationToken)
    {
        try
        {
            var result = await _omniRouteSettingsService.RefreshModelCatalogAsync(cancellationToken);
            return Ok(result);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to refresh OmniRoute model list.");
            return StatusCode(500, new ErrorDto
            {
                Error = "Failed to refresh OmniRoute model list."
            });
        }
    }

}
