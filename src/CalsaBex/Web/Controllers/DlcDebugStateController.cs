/*
 * Reads and updates DLC debug state at api/system/dlc-debug-state by passing both requests to
 * DlcDebugStateAppService. Both endpoints map errors the same way. A UserFriendlyException is
 * logged as a warning and returned as 400 with its own message. Any other exception is logged as
 * an error and returned as 500 with a fixed message, so internal details stay out of the reply.
 * Every error body uses ErrorDto.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/system/dlc-debug-state")]
public class DlcDebugStateController(
    DlcDebugStateAppService appService,
    ILogger<DlcDebugStateController> logger) : AbpControllerBase
{
    /// <summary>
    /// dlcId is optional and is passed to the service as given, including null.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(DlcDebugStateDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    public async Task<ActionResult<DlcDebugStateDto>> Get([FromQuery] string? dlcId = null)
    {
        try
        {
            var result = await appService.GetAsync(dlcId);
            return Ok(result);
        }
        catch (UserFriendlyException ex)
        {
            // The exception's message is returned to the client unchanged.
            logger.LogWarning(ex, "Invalid DLC program option read.");
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to load DLC program options.");
            return StatusCode(
                StatusCodes.Status500InternalServerError,
                new ErrorDto { Error = "Failed to load DLC program options." });
        }
    }

    [HttpPut]
    [ProducesResponseType(typeof(DlcDebugStateDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    public async Task<ActionResult<DlcDebugStateDto>> Update(
        [FromBody] UpdateDlcDebugStateRequestDto request,
        CancellationToken cancellationToken = default)
    {
        // Rejects a null body before the service is called, using the same ErrorDto shape as the
        // other errors.
        if (request is null)
        {
            return BadRequest(new ErrorDto { Error = "Request body is required." });
        }

        try
        {
            // Unlike the read, the update receives the request's cancellation token.
            var result = await appService.UpdateAsync(request, cancellationToken);
            return Ok(result);
        }
        catch (UserFriendlyException ex)
        {
            logger.LogWarning(ex, "Invalid DLC program option write.");
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (Exception ex)
        {
            // Exceptions other than UserFriendlyException land here, and the client gets only the
            // fixed message.
            logger.LogError(ex, "Failed to update DLC program options.");
            return StatusCode(
                StatusCodes.Status500InternalServerError,
                new ErrorDto { Error = "Failed to update DLC program options." });
        }
    }
}
