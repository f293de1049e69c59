/*
 * Exposes two quick-action endpoints over the quick action app service. Execute rejects a missing
 * body with 400, logs the request and runs the action. For an unsuccessful result it maps the
 * error code to an HTTP status through a fixed table and returns the service's response body with
 * that status. Thrown exceptions become a 500 in the same DTO shape. Configs returns the service's
 * configuration, or an empty default set on failure.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers
{
    /// <summary>
    /// Controller for QuickActions API endpoints
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [AutoConstructor]
    public partial class QuickActionsController : AbpControllerBase
    {
        private readonly IQuickActionAppService _quickActionAppService;
        private readonly ILogger<QuickActionsController> _logger;

        /// <summary>
        /// Executes a quick action command by source and command ID
        /// </summary>
        /// <param name="request">The quick action command request</param>
        /// <returns>The quick action response</returns>
        [HttpPost("execute")]
        [ProducesResponseType(typeof(QuickActionResponseDto), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(QuickActionResponseDto), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(QuickActionResponseDto), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(QuickActionResponseDto), StatusCodes.Status408RequestTimeout)]
        [ProducesResponseType(typeof(QuickActionResponseDto), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<ActionResult<QuickActionResponseDto>> ExecuteAsync(
            [FromBody] QuickActionCommandDto request)
        {
            // This check runs before the try so that the logging below can read request fields. No
            // correlation ID exists yet, so both ID fields are empty and ExitCode is -1.
            if (request == null)
            {
                return BadRequest(new QuickActionResponseDto
                {
                    Success = false,
                    ExitCode = -1,
                    ExecutionTimeMs = 0,
                    CorrelationId = string.Empty,
                    ErrorDetails = new QuickActionErrorDto
                    {
                        Code = "INVALID_REQUEST",
                        Message = "Request body is required",
                        CorrelationId = string.Empty
                    }
                });
            }

            try
            {
                _logger.LogInformation(
                    "Quick action execute request: CorrelationId={CorrelationId}, ProjectId={ProjectId}",
                    request.CorrelationId,
                    request.ProjectId);

                var result = await _quickActionAppService.ExecuteAsync(request);

                // Success always yields 200; otherwise the error code picks the status. For
                // example, "TIMEOUT" gives 408, and a null ErrorDetails falls through to 500 via
                // the default arm.
                var statusCode = result.Success
                    ? StatusCodes.Status200OK
                    : GetStatusCodeForError(result.ErrorDetails?.Code);

                _logger.LogInformation(
                    "Quick action result: CorrelationId={CorrelationId}, Success={Success}, ExitCode={ExitCode}, ExecutionTimeMs={ExecutionTimeMs}",
                    result.CorrelationId,
                    result.Success,
                    result.ExitCode,
                    result.ExecutionTimeMs);

                // The same result object is the body for both success and failure, so clients read
                // Success and ErrorDetails as well as the status.
                return StatusCode(statusCode, result);
            }
            catch (Exception ex)
            {
                // The response echoes the caller's correlation ID in both the top-level and
                // error-detail fields, falling back to empty when it is null. The exception text
                // is not returned, and Details is left empty.
                _logger.LogError(ex, "Error executing quick action: CorrelationId={CorrelationId}", request?.CorrelationId);
                return StatusCode(StatusCodes.Status500InternalServerError, new QuickActionResponseDto
                {
                    Success = false,
                    ExitCode = -1,
                    ExecutionTimeMs = 0,
                    CorrelationId = request?.CorrelationId ?? string.Empty,
                    ErrorDetails = new QuickActionErrorDto
                    {
                        Code = "EXECUTION_FAILED",
                        Message = "An unexpected error occurred",
                        Details = string.Empty,
                        CorrelationId = request?.CorrelationId ?? string.Empty
                    }
                });
            }
        }

        /// <summary>
        /// Gets all available quick action configurations
        /// </summary>
        /// <returns>Available quick action configurations</returns>
        [HttpGet("configs")]
        [ProducesResponseType(typeof(QuickActionsConfigDto), StatusCodes.Status200OK)]
        [Produces("application/json")]
        public async Task<ActionResult<QuickActionsConfigDto>> GetConfigsAsync()
        {
            try
            {
                var configs = await _quickActionAppService.GetConfigsAsync();
                return Ok(configs);
            }
            catch (Exception ex)
            {
                // The failure stays hidden from the client: the response is still 200, with no
                // commands, a 30-second default timeout and a 1,048,576-byte (1024 × 1024) output
                // cap.
                _logger.LogError(ex, "Error retrieving quick action configs");
                // Return empty configs on error
                return Ok(new QuickActionsConfigDto
                {
                    Commands = new List<QuickActionConfigItemDto>(),
                    DefaultTimeoutSeconds = 30,
                    MaxOutputSizeBytes = 1048576
                });
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and unknown or null codes fall back to 500, the
        /// same as EXECUTION_FAILED. COMMAND_NOT_FOUND, SUB_PATH_NOT_FOUND, INVALID_WORKING_DIR and
        /// INVALID_REQUEST all share 400, while PROJECT_NOT_FOUND alone maps to 404.
        /// </summary>
        private int GetStatusCodeForError(string? errorCode)
        {
            return errorCode switch
            {
                "INVALID_REQUEST" => StatusCodes.Status400BadRequest,
                "UNAUTHORIZED" => StatusCodes.Status403Forbidden,
                "COMMAND_NOT_FOUND" => StatusCodes.Status400BadRequest,
                "PROJECT_NOT_FOUND" => StatusCodes.Status404NotFound,
                "SUB_PATH_NOT_FOUND" => StatusCodes.Status400BadRequest,
                "INVALID_WORKING_DIR" => StatusCodes.Status400BadRequest,
                "TIMEOUT" => StatusCodes.Status408RequestTimeout,
                "EXECUTION_FAILED" => StatusCodes.Status500InternalServerError,
                _ => StatusCodes.Status500InternalServerError
            };
        }
    }
}
