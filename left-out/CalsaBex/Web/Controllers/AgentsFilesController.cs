/*
 * Exposes HTTP endpoints under a project-scoped route that list, read, save and glob-search
 * AGENTS.md files, passing each request to IAgentsFilesAppService after light input checks.
 * Service failures arrive as UserFriendlyException, and the actions turn them into 404, 400, 409
 * or 413 responses by looking for substrings in the exception message. Any other exception becomes
 * a 500 whose body includes the raw message. The controller keeps no state of its own beyond the
 * injected service and logger.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// API controller for managing AGENTS.md files in project directories.
/// Provides endpoints for listing, reading, creating, updating, and searching AGENTS.md files.
/// </summary>
[ApiController]
[Route("api/projects/{projectId:guid}/agents-files")]
public class AgentsFilesController : AbpControllerBase
{
    /// <summary>
    /// Does all of the file-system work; this controller only checks input and maps results and
    /// exceptions to HTTP responses.
    /// </summary>
    private readonly IAgentsFilesAppService _agentsFilesAppService;
    private readonly ILogger<AgentsFilesController> _logger;

    public AgentsFilesController(IAgentsFilesAppService agentsFilesAppService, ILogger<AgentsFilesController> logger)
    {
        _agentsFilesAppService = agentsFilesAppService;
        _logger = logger;
    }

    /// <summary>
    /// Lists AGENTS.md files in the project directory with optional filters.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="maxDepth">Maximum directory depth to scan (1-10)</param>
    /// <param name="maxFiles">Maximum number of files to return (1-10000)</param>
    /// <returns>List of AGENTS.md files with metadata</returns>
    [HttpGet]
    [ProducesResponseType(typeof(List<AgentsFileInfoDto>), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [Produces("application/json")]
    public async Task<ActionResult<List<AgentsFileInfoDto>>> GetFilesAsync(
        Guid projectId,
        [FromQuery] int? maxDepth = null,
        [FromQuery] int? maxFiles = null)
    {
        try
        {
            // Validate maxDepth if provided
            if (maxDepth.HasValue && (maxDepth.Value < 1 || maxDepth.Value > 10))
            {
                // Bounds are inclusive, so 1 and 10 pass while 0 or 11 get a 400; a null value
                // skips the check and is handed to the service unchanged.
                return BadRequest(new ErrorDto { Error = "Invalid maxDepth: must be between 1 and 10" });
            }

            // Validate maxFiles if provided
            if (maxFiles.HasValue && (maxFiles.Value < 1 || maxFiles.Value > 10000))
            {
                return BadRequest(new ErrorDto { Error = "Invalid maxFiles: must be between 1 and 10000" });
            }

            // Both limits are passed through as nullable values, so the service decides what an
            // absent limit means.
            var files = await _agentsFilesAppService.ScanDirectoryAsync(projectId, maxDepth, maxFiles);

            return Ok(files);
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("not found"))
        {
            // Any UserFriendlyException whose message contains "not found" lands here, and the
            // response always names the project id. string.Contains(string) is ordinal, so the
            // match is case-sensitive and the service's wording is effectively part of the
            // contract.
            _logger.LogWarning(ex, "Project not found: {ProjectId}", projectId);
            return NotFound(new ErrorDto { Error = $"Project not found: {projectId}" });
        }
        catch (Exception ex)
        {
            // This also catches UserFriendlyException instances whose message matched no filter
            // above, so they surface as 500 rather than 4xx.
            _logger.LogError(ex, "Failed to list AGENTS.md files for project: {ProjectId}", projectId);
            return StatusCode(500, new ErrorDto { Error = $"Failed to list files: {ex.Message}" });
        }
    }

    /// <summary>
    /// Gets the content of a specific AGENTS.md file by path.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="path">File path relative to project root</param>
    /// <returns>File content with metadata</returns>
    [HttpGet("content")]
    [ProducesResponseType(typeof(AgentsFileContentDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 413)]
    [Produces("application/json")]
    public async Task<ActionResult<AgentsFileContentDto>> GetFileContentAsync(
        Guid projectId,
        [FromQuery] string path)
    {
        try
        {
            // Null, empty or whitespace-only paths are rejected before the service is called.
            if (string.IsNullOrWhiteSpace(path))
            {
                return BadRequest(new ErrorDto { Error = "Path parameter is required" });
            }

            var fileContent = await _agentsFilesAppService.ReadFileAsync(projectId, path);

            return Ok(fileContent);
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("not found"))
        {
            // Exception filters are tried top to bottom, so a message containing both "not found"
            // and "too large" maps to 404, not 413.
            _logger.LogWarning(ex, "File not found: {Path} for project {ProjectId}", path, projectId);
            return NotFound(new ErrorDto { Error = $"File not found: {path}" });
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("too large"))
        {
            _logger.LogWarning(ex, "File too large: {Path} for project {ProjectId}", path, projectId);
            // The service's own message is returned unchanged in the 413 body.
            return StatusCode(StatusCodes.Status413PayloadTooLarge, new ErrorDto { Error = ex.Message });
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("Invalid file path"))
        {
            // Path validation itself lives in the service; this branch only maps its "Invalid file
            // path" message to 400.
            _logger.LogWarning(ex, "Invalid file path: {Path} for project {ProjectId}", path, projectId);
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read file: {Path} for project {ProjectId}", path, projectId);
            return StatusCode(500, new ErrorDto { Error = $"Failed to read file: {ex.Message}" });
        }
    }

    /// <summary>
    /// Creates or updates an AGENTS.md file with optimistic concurrency control.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="path">File path relative to project root</param>
    /// <param name="request">Save request with content and optional version for conflict detection</param>
    /// <returns>Save response with created flag and new version ID</returns>
    [HttpPost("content")]
    [ProducesResponseType(typeof(AgentsSaveFileResponseDto), 200)]
    [ProducesResponseType(typeof(AgentsSaveFileResponseDto), 201)]
    [ProducesResponseType(409)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 413)]
    [Produces("application/json")]
    public async Task<ActionResult<AgentsSaveFileResponseDto>> SaveFileContentAsync(
        Guid projectId,
        [FromQuery] string path,
        [FromBody] Application.Contracts.Dto.AgentsSaveFileRequestDto request)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return BadRequest(new ErrorDto { Error = "Path parameter is required" });
            }

            // A missing or unparseable JSON body binds as null, which is caught here before the
            // service runs.
            if (request == null)
            {
                return BadRequest(new ErrorDto { Error = "Request body is required" });
            }

            // The service returns a Created flag showing whether the file was new or overwritten,
            // and any version mismatch comes back as an exception.
            var response = await _agentsFilesAppService.WriteFileAsync(projectId, path, request);

            if (response.Created)
            {
                // A new file gets 201 and an overwrite gets 200. No Location header is set.
                return StatusCode(StatusCodes.Status201Created, response);
            }

            return Ok(response);
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("modified externally"))
        {
            // This filter comes first, so a message containing "modified externally" maps to 409
            // even if it also contains "not found" or "too large".
            _logger.LogWarning(ex, "Conflict detected for file: {Path} in project {ProjectId}", path, projectId);

            // Return conflict response with current version and content
            var conflictResponse = new
            {
                error = ex.Message,
                currentVersion = ex.Data["currentVersion"],
                yourVersion = ex.Data["yourVersion"],
                currentContent = ex.Data["currentContent"]
            };

            // The body is an anonymous object whose fields come from ex.Data, so a key the service
            // did not set serializes as null. It is shaped unlike ErrorDto, and clients can use
            // currentVersion and currentContent to merge and retry.
            return Conflict(conflictResponse);
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("not found") || ex.Message.Contains("does not exist"))
        {
            _logger.LogWarning(ex, "Resource not found for path: {Path} in project {ProjectId}", path, projectId);
            // Unlike the list endpoint, this returns the service's message instead of a fixed
            // text, and also accepts "does not exist" wording.
            return NotFound(new ErrorDto { Error = ex.Message });
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("Invalid file path"))
        {
            _logger.LogWarning(ex, "Invalid file path: {Path} for project {ProjectId}", path, projectId);
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("too large"))
        {
            _logger.LogWarning(ex, "Content too large for path: {Path} in project {ProjectId}", path, projectId);
            // Checked after the path filter, so a message containing both "Invalid file path" and
            // "too large" maps to 400.
            return StatusCode(StatusCodes.Status413PayloadTooLarge, new ErrorDto { Error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save file: {Path} for project {ProjectId}", path, projectId);
            return StatusCode(500, new ErrorDto { Error = $"Failed to save file: {ex.Message}" });
        }
    }

    /// <summary>
    /// Searches for AGENTS.md files matching a glob pattern.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="request">Search request with glob pattern</param>
    /// <returns>List of matching files</returns>
    [HttpPost("search")]
    [ProducesResponseType(typeof(AgentsSearchResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [Produces("application/json")]
    public async Task<ActionResult<AgentsSearchResponseDto>> SearchFilesAsync(
        Guid projectId,
        [FromBody] Application.Contracts.Dto.AgentsSearchRequestDto request)
    {
        try
        {
            // A null body or a blank Pattern is rejected here, so the service always receives a
            // non-empty pattern.
            if (request == null || string.IsNullOrWhiteSpace(request.Pattern))
            {
                return BadRequest(new ErrorDto { Error = "Search pattern is required" });
            }

            var response = await _agentsFilesAppService.SearchFilesAsync(projectId, request);

            return Ok(response);
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("not found"))
        {
            _logger.LogWarning(ex, "Project not found: {ProjectId}", projectId);
            // Checked before the "Pattern" filter, so a message mentioning both a missing item and
            // the pattern maps to 404.
            return NotFound(new ErrorDto { Error = $"Project not found: {projectId}" });
        }
        catch (Volo.Abp.UserFriendlyException ex) when (ex.Message.Contains("Pattern"))
        {
            _logger.LogWarning(ex, "Invalid search pattern for project {ProjectId}", projectId);
            // Only messages containing "Pattern" with a capital P land here, because the ordinal
            // match is case-sensitive.
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to search files for project: {ProjectId}", projectId);
            // Unmatched failures, including a UserFriendlyException without the expected wording,
            // return 500 with the exception message exposed in the body.
            return StatusCode(500, new ErrorDto { Error = $"Failed to search files: {ex.Message}" });
        }
    }
}
