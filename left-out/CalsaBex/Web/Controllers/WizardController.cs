/*
 * Exposes two JSON endpoints under api/wizard that hand work to the wizard component service and
 * turn its results into HTTP responses. Detection takes no input, and any exception it raises is
 * logged and returned as a 500 with a message. Installation first checks the requested component
 * id, then logs it and passes it to the same service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Provides guided setup wizard operations.
/// </summary>
[ApiController]
[Route("api/wizard")]
public class WizardController : ControllerBase
{
    /// <summary>
    /// One service handles both detection and installation, so this controller only validates
    /// input, logs and maps results to HTTP.
    /// </summary>
    private readonly IWizardComponentDetectionAppService _detectionService;
    private readonly ILogger<WizardController> _logger;

    public WizardController(
        IWizardComponentDetectionAppService detectionService,
        ILogger<WizardController> logger)
    {
        _detectionService = detectionService;
        _logger = logger;
    }

    /// <summary>
    /// Detects wizard-managed runtime components from the current execution context.
    /// </summary>
    [HttpGet("components/detect")]
    [ProducesResponseType(typeof(WizardComponentDetectionResponseDto), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<WizardComponentDetectionResponseDto>> DetectComponents(
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Wizard component detection requested");

        try
        {
            // The bound cancellation token follows the HTTP request, so an aborted request can
            // stop detection early.
            var response = await _detectionService.DetectAsync(cancellationToken);
            return Ok(response);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Wizard component detection failed");
            // Every exception becomes a 500 whose body pairs a fixed message with the exception's
            // own Message text, after the full exception is logged.
            return StatusCode(StatusCodes.Status500InternalServerError, new
            {
                message = "Component detection failed.",
                error = exception.Message
            });
        }
    }

    /// <summary>
    /// Installs a wizard-managed component.
    /// </summary>
    [HttpPost("components/install")]
    [ProducesResponseType(typeof(InstallWizardComponentResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Produces("application/json")]
    public async Task<ActionResult<InstallWizardComponentResultDto>> InstallComponent(
        [FromBody] InstallWizardComponentRequestDto request,
        CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace-only id such as "  " gets a 400 before any logging or
        // service call.
        if (string.IsNullOrWhiteSpace(request.ComponentId))
        {
            return BadRequest(new { message = "ComponentId is required." });
        }

        _logger.LogInformation("Wizard component install requested: {ComponentId}", request.ComponentId);

        var result = await _detectionService.InstallAsync(request.ComponentId, cancellationToken);
        // The service result is sent as 200 whatever it holds.
        return Ok(result);
    }
}
