/*
 * Exposes GET and PUT for the planning direction defaults, and both delegate to the app service
 * through one shared wrapper. The wrapper runs the service call and returns 200 with the resulting
 * DTO. It maps failures by exception type: validation failures become 400 with the message and
 * error list, invalid-configuration failures become 500 with the exception message, and anything
 * else becomes 500 with a generic message built from the operation name.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/settings/planning-direction-defaults")]
public sealed class ProposalPlanningDirectionDefaultsController : AbpControllerBase
{
    private readonly IProposalPlanningDirectionDefaultsAppService _appService;
    private readonly ILogger<ProposalPlanningDirectionDefaultsController> _logger;

    public ProposalPlanningDirectionDefaultsController(
        IProposalPlanningDirectionDefaultsAppService appService,
        ILogger<ProposalPlanningDirectionDefaultsController> logger)
    {
        _appService = appService;
        _logger = logger;
    }

    [HttpGet]
    [ProducesResponseType(typeof(ProposalPlanningDirectionDefaultsDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProposalPlanningDirectionDefaultsValidationErrorResponseDto), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    public async Task<ActionResult<ProposalPlanningDirectionDefaultsDto>> Get(CancellationToken cancellationToken)
    {
        // The operation name appears in the log messages. For unexpected failures it also appears
        // in the response text, for example "Failed to load planning direction defaults."
        return await HandleAsync(
            () => _appService.GetAsync(cancellationToken),
            "load planning direction defaults");
    }

    [HttpPut]
    [ProducesResponseType(typeof(ProposalPlanningDirectionDefaultsDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProposalPlanningDirectionDefaultsValidationErrorResponseDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProposalPlanningDirectionDefaultsValidationErrorResponseDto), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    public async Task<ActionResult<ProposalPlanningDirectionDefaultsDto>> Update(
        [FromBody] ProposalPlanningDirectionDefaultsDto input,
        CancellationToken cancellationToken)
    {
        return await HandleAsync(
            () => _appService.UpdateAsync(input, cancellationToken),
            "save planning direction defaults");
    }

    /// <summary>
    /// The catch clauses run from specific to general. The final catch (Exception) must stay last,
    /// because C# rejects a more specific catch that follows it.
    /// </summary>
    private async Task<ActionResult<ProposalPlanningDirectionDefaultsDto>> HandleAsync(
        Func<Task<ProposalPlanningDirectionDefaultsDto>> action,
        string operationName)
    {
        try
        {
            var result = await action();
            return Ok(result);
        }
        catch (ProposalPlanningDirectionDefaultsValidationException ex)
        {
            _logger.LogWarning(ex, "Rejected request to {OperationName}.", operationName);
            // Only validation failures are logged as warnings and return the exception's Errors
            // list. The other two branches set only Error.
            return BadRequest(new ProposalPlanningDirectionDefaultsValidationErrorResponseDto
            {
                Error = ex.Message,
                Errors = ex.Errors.ToList()
            });
        }
        catch (ProposalPlanningDirectionDefaultsInvalidConfigurationException ex)
        {
            _logger.LogError(ex, "Failed to {OperationName}.", operationName);
            return StatusCode(StatusCodes.Status500InternalServerError, new ProposalPlanningDirectionDefaultsValidationErrorResponseDto
            {
                Error = ex.Message
            });
        }
        catch (Exception ex)
        {
            // The text of an unexpected exception stays out of the response and reaches only the
            // log.
            _logger.LogError(ex, "Failed to {OperationName}.", operationName);
            return StatusCode(StatusCodes.Status500InternalServerError, new ProposalPlanningDirectionDefaultsValidationErrorResponseDto
            {
                Error = $"Failed to {operationName}."
            });
        }
    }
}
