/*
 * Reads and replaces the standard phrase configuration, sending both actions through one handler
 * that turns results and exceptions into HTTP responses. Success gives 200 with the configuration.
 * A StandardPhraseValidationException gives 400 with its message and error list, and any other
 * exception gives 500 with a generic message built from the operation name.
 */
namespace CalsaBex.Web.Controllers;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Volo.Abp.AspNetCore.Mvc;
using System.Linq;

[ApiController]
[Route("api/settings/standard-phrases")]
public sealed class StandardPhraseConfigurationController : AbpControllerBase
{
    private IStandardPhraseConfigurationAppService appService;
    private ILogger<StandardPhraseConfigurationController> logger;

    public StandardPhraseConfigurationController(IStandardPhraseConfigurationAppService appService, ILogger<StandardPhraseConfigurationController> logger)
    {
        this.appService = appService;
        this.logger = logger;
    }

    [HttpGet]
    [ProducesResponseType(typeof(StandardPhraseConfigurationDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(StandardPhraseValidationErrorResponseDto), StatusCodes.Status400BadRequest)]
    [Produces("application/json")]
    public async Task<ActionResult<StandardPhraseConfigurationDto>> Get(CancellationToken cancellationToken)
    {
        // Passing a lambda defers the service call into HandleAsync's try block, so exceptions
        // thrown by the call are caught there, whether thrown at once or when awaited.
        return await HandleAsync(() => appService.GetAsync(cancellationToken), "load standard phrase configuration");
    }

    [HttpPut]
    [ProducesResponseType(typeof(StandardPhraseConfigurationDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(StandardPhraseValidationErrorResponseDto), StatusCodes.Status400BadRequest)]
    [Produces("application/json")]
    public async Task<ActionResult<StandardPhraseConfigurationDto>> Update([FromBody] StandardPhraseConfigurationDto input, CancellationToken cancellationToken)
    {
        // The operation name is used both in log messages and in the 500 text, giving "Failed to
        // save standard phrase configuration."
        return await HandleAsync(() => appService.UpdateAsync(input, cancellationToken), "save standard phrase configuration");
    }

    private async Task<ActionResult<StandardPhraseConfigurationDto>> HandleAsync(Func<Task<StandardPhraseConfigurationDto>> action, string operationName)
    {
        try
        {
            var result = await action();
            return Ok(result);
        }
        catch (StandardPhraseValidationException ex)
        {
            // Rejected input is logged as a warning, while unexpected failures below are logged as
            // errors.
            logger.LogWarning(ex, "Rejected request to {OperationName}.", operationName);
            // The validation errors are copied into a list so the response carries every reported
            // error alongside the summary message.
            return BadRequest(new StandardPhraseValidationErrorResponseDto
            {
                Error = ex.Message,
                Errors = ex.Errors.ToList()
            });
        }
        catch (Exception ex)
        {
            // This catch also takes OperationCanceledException from a cancelled request, which
            // then gives a 500 and an error log.
            logger.LogError(ex, "Failed to {OperationName}.", operationName);
            // The body uses only the operation name, so the exception's own message appears in the
            // log but not in the response.
            return StatusCode(StatusCodes.Status500InternalServerError, new StandardPhraseValidationErrorResponseDto
            {
                Error = $"Failed to {operationName}."
            });
        }
    }
}
