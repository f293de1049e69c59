/*
 * Exposes three endpoints under api/steam. Each one passes a deferred call on the Steam
 * application service to HandleSteamRequestAsync, which awaits the call and turns its result or
 * exception into an HTTP response. A success returns 200 with the service's DTO. Business
 * exceptions become 400. A SteamWebApiException's error code is mapped by MapSteamStatusCode to
 * 504, 429, 502 or 400. Any other exception is logged as an error and becomes 500. CreateError
 * builds every error body.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/steam")]
public sealed class SteamController : AbpControllerBase
{
    private readonly ISteamAppService _steamAppService;
    private readonly ILogger<SteamController> _logger;

    public SteamController(
        ISteamAppService steamAppService,
        ILogger<SteamController> logger)
    {
        _steamAppService = steamAppService;
        _logger = logger;
    }

    [HttpGet("achievements")]
    [ProducesResponseType(typeof(SteamAchievementListResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status429TooManyRequests)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status502BadGateway)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status504GatewayTimeout)]
    public Task<ActionResult<SteamAchievementListResponseDto>> GetAchievementsAsync(
        CancellationToken cancellationToken = default)
    {
        // The service call is wrapped in a lambda so that it first runs inside the handler's try
        // block, where a synchronous throw is caught as well. The request's cancellation token is
        // captured by the lambda.
        return HandleSteamRequestAsync(
            () => _steamAppService.ListAchievementsAsync(cancellationToken),
            "list Steam achievements");
    }

    [HttpPost("sync")]
    [ProducesResponseType(typeof(SteamSyncResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status429TooManyRequests)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status502BadGateway)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status504GatewayTimeout)]
    public Task<ActionResult<SteamSyncResultDto>> SyncAsync(
        [FromBody] SteamSyncRequestDto input,
        CancellationToken cancellationToken = default)
    {
        return HandleSteamRequestAsync(
            () => _steamAppService.SyncAsync(input, cancellationToken),
            "sync Steam achievements");
    }

    [HttpPut("config")]
    [ProducesResponseType(typeof(SteamConfigDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorDto), StatusCodes.Status400BadRequest)]
    public Task<ActionResult<SteamConfigDto>> UpdateConfigAsync(
        [FromBody] UpdateSteamConfigRequestDto input,
        CancellationToken cancellationToken = default)
    {
        return HandleSteamRequestAsync(
            () => _steamAppService.UpdateConfigAsync(input, cancellationToken),
            "update Steam configuration");
    }

    /// <summary>
    /// Catch clauses are tried in order. The validation-code filter is checked first, then
    /// SteamWebApiException. The general BusinessException clause only receives what neither
    /// earlier clause handled, and the final clause receives everything else.
    /// </summary>
    private async Task<ActionResult<T>> HandleSteamRequestAsync<T>(
        Func<Task<T>> action,
        string operationName)
    {
        try
        {
            var result = await action();
            return Ok(result);
        }
        catch (BusinessException exception) when (string.Equals(
            exception.Code,
            "PCode.Steam.Validation",
            StringComparison.Ordinal))
        {
            _logger.LogWarning(
                exception,
                "Rejected request to {OperationName}.",
                operationName);

            return BadRequest(CreateError(exception.Message, exception.Code));
        }
        catch (SteamWebApiException exception)
        {
            _logger.LogWarning(
                exception,
                "Steam request failed while attempting to {OperationName}.",
                operationName);

            // The HTTP status comes from the exception's error code. The same code is echoed in
            // the body so clients can tell the failure kinds apart.
            return StatusCode(
                MapSteamStatusCode(exception.ErrorCode),
                CreateError(exception.Message, exception.ErrorCode));
        }
        catch (BusinessException exception)
        {
            _logger.LogWarning(
                exception,
                "Rejected request to {OperationName}.",
                operationName);

            return BadRequest(CreateError(exception.Message, exception.Code));
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Failed to {OperationName}.",
                operationName);

            // The body carries only the operation name and no error code. The exception's message
            // is not returned to the caller.
            return StatusCode(
                StatusCodes.Status500InternalServerError,
                CreateError($"Failed to {operationName}."));
        }
    }

    /// <summary>
    /// Maps the Steam error code to a status. For example, "PCode.Steam.RateLimited" gives 429 and
    /// "PCode.Steam.Timeout" gives 504, while null or any unlisted code falls back to 400.
    /// </summary>
    private static int MapSteamStatusCode(string? errorCode)
    {
        return errorCode switch
        {
            "PCode.Steam.Timeout" => StatusCodes.Status504GatewayTimeout,
            "PCode.Steam.RateLimited" => StatusCodes.Status429TooManyRequests,
            "PCode.Steam.Unavailable" => StatusCodes.Status502BadGateway,
            _ => StatusCodes.Status400BadRequest,
        };
    }

    /// <summary>
    /// The error code is optional, and the 500 path leaves it null.
    /// </summary>
    private static ErrorDto CreateError(string message, string? errorCode = null)
    {
        return new ErrorDto
        {
            Error = message,
            ErrorCode = errorCode,
        };
    }
}
