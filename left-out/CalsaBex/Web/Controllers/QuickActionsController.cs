/*
 * Exposes two endpoints under api/QuickActions: one runs a quick-action command through the
 * application service and turns the outcome into an HTTP status, and the other returns the command
 * configuration for the frontend. Execution responses carry a QuickActionResponseDto body on every
 * path, so callers read Success, ExitCode and ErrorDetails alongside the status. A missing body
 * yields 400 before the service is called, a failed result's error code is mapped to a status by
 * GetStatusCodeForError, and an unexpected exception yields 500 with the request's correlation id.
 * When config retrieval throws, the error is logged and an empty configuration is returned with
 * 200.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Quick actions API controller
/// </summary>
[ApiController]
[Route("api/[controller]")]
[AutoConstructor]
public partial class QuickActionsController : AbpControllerBase
{
    private readonly IQuickActionAppService _quickActionAppService;
    private readonly ILogger<QuickActionsController> _logger;

    /// <summary>
    /// Execute a quick action command
    /// </summary>
    /// <param name="request">Quick action command request</param>
    /// <returns>Execution result</returns>
    [HttpPost("execute")]
    [ProducesResponseType(typeof(QuickActionResponseDto), 200)]
    [ProducesResponseType(typeof(QuickActionResponseDto), 400)]
    [ProducesResponseType(typeof(QuickActionResponseDto), 403)]
    [ProducesResponseType(typeof(QuickActionResponseDto), 408)]
    [ProducesResponseType(typeof(QuickActionResponseDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<QuickActionResponseDto>> ExecuteAsync([FromBody] QuickActionCommandDto request)
    {
        try
        {
            // This rejects a missing body before the service is called. Both correlation ids stay
            // empty because the request supplies none.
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

            // The request is logged before execution, so a call that throws or stalls still leaves
            // its correlation id in the log.
            _logger.LogInformation(
                "Quick action execute request: CorrelationId={CorrelationId}, ProjectId={ProjectId}",
                request.CorrelationId,
                request.ProjectId);

            // Failures that the service reports through the result's fields are mapped below; any
            // exception it throws goes to the catch block.
            var result = await _quickActionAppService.ExecuteAsync(request);

            // Map result to appropriate HTTP status code
            int statusCode = result.Success ? 200 : GetStatusCodeForError(result.ErrorDetails?.Code);

            _logger.LogInformation(
                "Quick action result: CorrelationId={CorrelationId}, Success={Success}, ExitCode={ExitCode}, ExecutionTimeMs={ExecutionTimeMs}",
                result.CorrelationId,
                result.Success,
                result.ExitCode,
                result.ExecutionTimeMs);

            // The result DTO is returned as the body for every status. For example, a result with
            // Success false and code "TIMEOUT" goes out as a 408 carrying the full DTO.
            return StatusCode(statusCode, result);
        }
        catch (Exception ex)
        {
            // The null-conditional access keeps this log call from throwing while the original
            // exception is being handled.
            _logger.LogError(ex, "Error executing quick action: CorrelationId={CorrelationId}", request?.CorrelationId);
            return StatusCode(500, new QuickActionResponseDto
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
    /// Get whitelisted quick action commands for frontend rendering
    /// </summary>
    /// <returns>Quick actions configuration</returns>
    [HttpGet("configs")]
    [ProducesResponseType(typeof(QuickActionsConfigDto), 200)]
    [Produces("application/json")]
    public async Task<ActionResult<QuickActionsConfigDto>> GetConfigsAsync()
    {
        try
        {
            var result = await _quickActionAppService.GetConfigsAsync();
            return Ok(result);
        }
        catch (Exception ex)
        {
            // The fallback config has no commands, a 30-second default timeout and a 1048576-byte
            // output limit (1024 × 1024). The log entry is the only sign that retrieval failed.
            _logger.LogError(ex, "Error retrieving quick action configs");

            // Return empty config instead of error for frontend to handle gracefully
            return Ok(new QuickActionsConfigDto
            {
                Commands = new List<QuickActionConfigItemDto>(),
                DefaultTimeoutSeconds = 30,
                MaxOutputSizeBytes = 1048576
            });
        }
    }

    /// <summary>
    /// Get appropriate HTTP status code for error code
    /// </summary>
    private int GetStatusCodeForError(string? errorCode)
    {
        // Null and unknown codes both fall to 500, so a failed result with no ErrorDetails returns
        // 500. "PROJECT_NOT_FOUND" is the only code that gives 404. Request-side problems such as
        // "COMMAND_NOT_FOUND" and "SUB_PATH_NOT_FOUND" give 400. "EXECUTION_FAILED" maps to the
        // same 500 as the default arm.
        return errorCode switch
        {
            "INVALID_REQUEST" => 400,
            "UNAUTHORIZED" => 403,
            "COMMAND_NOT_FOUND" => 400,
            "PROJECT_NOT_FOUND" => 404,
            "SUB_PATH_NOT_FOUND" => 400,
            "INVALID_WORKING_DIR" => 400,
            "TIMEOUT" => 408,
            "EXECUTION_FAILED" => 500,
            _ => 500
        };
    }
}
