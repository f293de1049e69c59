/*
 * Exposes HTTP endpoints under api/git that read Git status, diffs and the current branch, and
 * that stage, unstage and commit files, by passing each request to IGitAppService. Every action
 * except GetBranch first rejects a missing or empty projectId and wraps the Guid in ProjectId. It
 * then calls the ...ByPath service method when repositoryPath has non-whitespace text, and the
 * project-root method otherwise. A null result becomes 404, a value becomes 200, and an exception
 * is logged and returned as 500. Error bodies have a different shape in each action.
 */
using CalsaBex.Application;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Controller for Git repository operations.
/// Provides API endpoints for Git status querying and management.
/// </summary>
[ApiController]
[Route("api/git")]
[AutoConstructor]
public partial class GitController : ControllerBase
{
    /// <summary>
    /// Does all repository work; this controller only validates input and maps results to HTTP
    /// responses. Both fields are assigned by the constructor that [AutoConstructor] generates for
    /// this partial class.
    /// </summary>
    private readonly IGitAppService _gitAppService;
    /// <summary>
    /// Every failure is logged with the request values; GetStatus also logs at debug level when a
    /// request arrives and when it completes without a result.
    /// </summary>
    private readonly ILogger<GitController> _logger;

    /// <summary>
    /// Gets the Git repository status for a project.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="repositoryPath">Optional relative path under the project root (e.g., "repos/TallaTia.Libs.Exploration")</param>
    /// <returns>Git status information</returns>
    [HttpGet("status")]
    [Produces("application/json")]
    public async Task<ActionResult<CalsaBex.DomainServices.GitStatusDto>> GetStatus(
        [FromQuery] Guid? projectId,
        [FromQuery] string? repositoryPath)
    {
        // Used only in log messages, so a blank or whitespace path is logged as (project-root),
        // while the response bodies still echo the raw repositoryPath. For example, a
        // repositoryPath of "  " is logged as (project-root) but comes back as "  " in a 404 body.
        var repositoryScope = string.IsNullOrWhiteSpace(repositoryPath)
            ? "(project-root)"
            : repositoryPath;

        // The validation returns sit inside the try, so only ProjectId.From and the service calls
        // can reach the catch blocks below.
        try
        {
            // A missing query value and an all-zero Guid are treated alike, and both get the same
            // 400 INVALID_PROJECT_ID body.
            if (!projectId.HasValue || projectId.Value == Guid.Empty)
            {
                return BadRequest(new
                {
                    code = "INVALID_PROJECT_ID",
                    message = "projectId must be provided",
                    repositoryPath
                });
            }

            var projectIdTyped = CalsaBex.Models.ProjectId.From(projectId.Value);
            _logger.LogDebug(
                "Received Git status request. ProjectId={ProjectId} RepositoryPath={RepositoryPath}",
                projectIdTyped,
                repositoryScope);

            CalsaBex.DomainServices.GitStatusDto? result;
            // This uses the same IsNullOrWhiteSpace test as repositoryScope, so the scope in the
            // log and the service method chosen here always agree.
            if (!string.IsNullOrWhiteSpace(repositoryPath))
            {
                result = await _gitAppService.GetStatusByPathAsync(projectIdTyped, repositoryPath);
            }
            else
            {
                result = await _gitAppService.GetStatusAsync(projectIdTyped);
            }

            // A null from either service method is treated as not found. The wording depends on
            // whether a path was given: only the path variant mentions a failed status query.
            if (result == null)
            {
                _logger.LogDebug(
                    "Git status request completed without a result. ProjectId={ProjectId} RepositoryPath={RepositoryPath}",
                    projectIdTyped,
                    repositoryScope);
                return NotFound(new
                {
                    code = "GIT_STATUS_UNAVAILABLE",
                    message = string.IsNullOrWhiteSpace(repositoryPath)
                        ? "Git repository not found or invalid"
                        : "Git repository not found, invalid, or status query failed",
                    projectId = projectId.Value,
                    repositoryPath
                });
            }

            return Ok(result);
        }
        catch (BusinessException ex)
        {
            // BusinessException is ABP's exception for rejected requests. It is answered with 400
            // and its own message, while any other exception goes to the 500 handler below. C#
            // requires this more specific catch to stay ahead of catch (Exception).
            _logger.LogWarning(
                ex,
                "Git status request was rejected. ProjectId={ProjectId} RepositoryPath={RepositoryPath}",
                projectId,
                repositoryScope);
            return BadRequest(new
            {
                code = "INVALID_GIT_STATUS_REQUEST",
                message = ex.Message,
                projectId,
                repositoryPath
            });
        }
        catch (Exception ex)
        {
            // Unlike the 400 branch, this body pairs a fixed message with details holding the raw
            // exception message.
            _logger.LogError(
                ex,
                "Failed to get Git status. ProjectId={ProjectId} RepositoryPath={RepositoryPath}",
                projectId,
                repositoryScope);
            return StatusCode(500, new
            {
                code = "GIT_STATUS_FAILED",
                message = "Failed to get Git status",
                projectId,
                repositoryPath,
                details = ex.Message
            });
        }
    }

    /// <summary>
    /// Gets the Git diff for a specific file in a project.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="repositoryPath">Optional relative path under the project root</param>
    /// <param name="filePath">The file path relative to repository root</param>
    /// <param name="staged">Whether to get staged changes</param>
    /// <returns>Git diff information</returns>
    [HttpGet("diff")]
    [Produces("application/json")]
    public async Task<ActionResult<CalsaBex.DomainServices.GitDiffDto>> GetDiff(
        [FromQuery] Guid? projectId,
        [FromQuery] string? repositoryPath,
        [FromQuery] string? filePath,
        [FromQuery] bool staged = false)
    {
        try
        {
            // filePath is checked before projectId, so a request missing both gets the empty-path
            // error. Both checks report code INVALID_PATH and differ only in Message.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return BadRequest(new CalsaBex.DomainServices.GitErrorResponse
                {
                    Error = new CalsaBex.DomainServices.GitErrorDetail
                    {
                        Code = "INVALID_PATH",
                        Message = "File path cannot be empty"
                    }
                });
            }

            if (!projectId.HasValue || projectId.Value == Guid.Empty)
            {
                return BadRequest(new CalsaBex.DomainServices.GitErrorResponse
                {
                    Error = new CalsaBex.DomainServices.GitErrorDetail
                    {
                        Code = "INVALID_PATH",
                        Message = "projectId must be provided"
                    }
                });
            }

            var projectIdTyped = CalsaBex.Models.ProjectId.From(projectId.Value);

            CalsaBex.DomainServices.GitDiffDto? result;
            // Same choice as in GetStatus. staged is passed through unchanged and is false when
            // the query omits it.
            if (!string.IsNullOrWhiteSpace(repositoryPath))
            {
                result = await _gitAppService.GetDiffByPathAsync(projectIdTyped, repositoryPath, filePath, staged);
            }
            else
            {
                result = await _gitAppService.GetDiffAsync(projectIdTyped, filePath, staged);
            }

            // A null diff becomes FILE_NOT_FOUND with the requested path appended; for example,
            // filePath src/a.cs gives "File not found: src/a.cs".
            if (result == null)
            {
                return NotFound(new CalsaBex.DomainServices.GitErrorResponse
                {
                    Error = new CalsaBex.DomainServices.GitErrorDetail
                    {
                        Code = "FILE_NOT_FOUND",
                        Message = "File not found: " + filePath
                    }
                });
            }

            return Ok(result);
        }
        catch (Exception ex)
        {
            // The ?? "default" substitution covers only null; a whitespace path is logged as is,
            // even though the project-root method was used.
            _logger.LogError(ex,
                "Failed to get Git diff for file {FilePath} in project {ProjectId}, repository {RepositoryPath}",
                filePath, projectId, repositoryPath ?? "default");

            return StatusCode(500, new CalsaBex.DomainServices.GitErrorResponse
            {
                Error = new CalsaBex.DomainServices.GitErrorDetail
                {
                    Code = "REPO_ACCESS_ERROR",
                    Message = "Failed to get Git diff",
                    Details = ex.Message
                }
            });
        }
    }

    /// <summary>
    /// Gets the current branch name for a project.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <returns>The current branch name</returns>
    [HttpGet("branch")]
    [Produces("application/json")]
    public async Task<ActionResult<object>> GetBranch([FromQuery] Guid projectId)
    {
        try
        {
            // Unlike the other actions, projectId here is a non-nullable Guid and is not compared
            // with Guid.Empty before being wrapped. Any exception from ProjectId.From or the
            // service ends in the 500 branch.
            var projectIdTyped = CalsaBex.Models.ProjectId.From(projectId);
            var branch = await _gitAppService.GetBranchAsync(projectIdTyped);

            // A null branch name means no repository was found. A found branch is wrapped as {
            // branch } rather than returned as a bare string.
            if (branch == null)
            {
                return NotFound(new { error = "Git repository not found" });
            }

            return Ok(new { branch });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get current branch for project {ProjectId}", projectId);
            return StatusCode(500, new { error = "Failed to get current branch", details = ex.Message });
        }
    }

    /// <summary>
    /// Stages a file (adds to staging area).
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="repositoryPath">Optional relative path under the project root</param>
    /// <param name="filePath">The file path to stage</param>
    /// <returns>Operation result</returns>
    [HttpPost("stage")]
    [Produces("application/json")]
    public async Task<ActionResult<object>> StageFile(
        [FromQuery] Guid? projectId,
        [FromQuery] string? repositoryPath,
        [FromQuery] string? filePath)
    {
        try
        {
            // Validation order matches GetDiff, path first and then projectId, but both failures
            // here return a plain { error } object.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return BadRequest(new { error = "File path cannot be empty" });
            }

            if (!projectId.HasValue || projectId.Value == Guid.Empty)
            {
                return BadRequest(new { error = "projectId must be provided" });
            }

            var projectIdTyped = CalsaBex.Models.ProjectId.From(projectId.Value);

            bool result;
            if (!string.IsNullOrWhiteSpace(repositoryPath))
            {
                result = await _gitAppService.StageFileByPathAsync(projectIdTyped, repositoryPath, filePath);
            }
            else
            {
                result = await _gitAppService.StageFileAsync(projectIdTyped, filePath);
            }

            // The service's bool is returned as success with status 200 even when it is false;
            // only an exception produces 500.
            return Ok(new { success = result });
        }
        catch (Exception ex)
        {
            // Only filePath is logged here, not projectId or repositoryPath.
            _logger.LogError(ex, "Failed to stage file {FilePath}", filePath);
            return StatusCode(500, new { success = false, error = ex.Message });
        }
    }

    /// <summary>
    /// Unstages a file (removes from staging area).
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="repositoryPath">Optional relative path under the project root</param>
    /// <param name="filePath">The file path to unstage</param>
    /// <returns>Operation result</returns>
    [HttpPost("unstage")]
    [Produces("application/json")]
    public async Task<ActionResult<object>> UnstageFile(
        [FromQuery] Guid? projectId,
        [FromQuery] string? repositoryPath,
        [FromQuery] string? filePath)
    {
        try
        {
            // Same checks, in the same order, as StageFile.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return BadRequest(new { error = "File path cannot be empty" });
            }

            if (!projectId.HasValue || projectId.Value == Guid.Empty)
            {
                return BadRequest(new { error = "projectId must be provided" });
            }

            var projectIdTyped = CalsaBex.Models.ProjectId.From(projectId.Value);

            bool result;
            if (!string.IsNullOrWhiteSpace(repositoryPath))
            {
                result = await _gitAppService.UnstageFileByPathAsync(projectIdTyped, repositoryPath, filePath);
            }
            else
            {
                result = await _gitAppService.UnstageFileAsync(projectIdTyped, filePath);
            }

            // As in StageFile, a false from the service still returns 200 with success false.
            return Ok(new { success = result });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to unstage file {FilePath}", filePath);
            return StatusCode(500, new { success = false, error = ex.Message });
        }
    }

    /// <summary>
    /// Stages all changes in the repository.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="repositoryPath">Optional relative path under the project root</param>
    /// <returns>Number of files staged</returns>
    [HttpPost("stage-all")]
    [Produces("application/json")]
    public async Task<ActionResult<object>> StageAll(
        [FromQuery] Guid? projectId,
        [FromQuery] string? repositoryPath)
    {
        try
        {
            if (!projectId.HasValue || projectId.Value == Guid.Empty)
            {
                return BadRequest(new { error = "projectId must be provided" });
            }

            var projectIdTyped = CalsaBex.Models.ProjectId.From(projectId.Value);

            int result;
            if (!string.IsNullOrWhiteSpace(repositoryPath))
            {
                result = await _gitAppService.StageAllByPathAsync(projectIdTyped, repositoryPath);
            }
            else
            {
                result = await _gitAppService.StageAllAsync(projectIdTyped);
            }

            // The service's count is passed through, so 3 staged files give { success: true,
            // filesStaged: 3 }. success is fixed at true on this path.
            return Ok(new { success = true, filesStaged = result });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to stage all files");
            // A failure reports filesStaged as 0 next to the message, so the body keeps the same
            // fields as a success.
            return StatusCode(500, new { success = false, filesStaged = 0, error = ex.Message });
        }
    }

    /// <summary>
    /// Unstages all files in the repository.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="repositoryPath">Optional relative path under the project root</param>
    /// <returns>Number of files unstaged</returns>
    [HttpPost("unstage-all")]
    [Produces("application/json")]
    public async Task<ActionResult<object>> UnstageAll(
        [FromQuery] Guid? projectId,
        [FromQuery] string? repositoryPath)
    {
        try
        {
            if (!projectId.HasValue || projectId.Value == Guid.Empty)
            {
                return BadRequest(new { error = "projectId must be provided" });
            }

            var projectIdTyped = CalsaBex.Models.ProjectId.From(projectId.Value);

            int result;
            if (!string.IsNullOrWhiteSpace(repositoryPath))
            {
                result = await _gitAppService.UnstageAllByPathAsync(projectIdTyped, repositoryPath);
            }
            else
            {
                result = await _gitAppService.UnstageAllAsync(projectIdTyped);
            }

            // The unstaged count is reported under the same filesStaged key that StageAll uses, so
            // clients read one field name for both.
            return Ok(new { success = true, filesStaged = result });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to unstage all files");
            return StatusCode(500, new { success = false, filesStaged = 0, error = ex.Message });
        }
    }

    /// <summary>
    /// Creates a commit with the specified options.
    /// </summary>
    /// <param name="projectId">The project ID</param>
    /// <param name="repositoryPath">Optional relative path under the project root</param>
    /// <param name="request">The commit request containing message and options</param>
    /// <returns>Commit response with hash on success</returns>
    [HttpPost("commit")]
    [Produces("application/json")]
    public async Task<ActionResult<CalsaBex.DomainServices.Contracts.GitCommitResponseDto>> Commit(
        [FromQuery] Guid? projectId,
        [FromQuery] string? repositoryPath,
        [FromBody] CalsaBex.DomainServices.Contracts.GitCommitRequestDto request)
    {
        try
        {
            if (!projectId.HasValue || projectId.Value == Guid.Empty)
            {
                return BadRequest(new CalsaBex.DomainServices.Contracts.GitCommitResponseDto
                {
                    Success = false,
                    ErrorMessage = "projectId must be provided"
                });
            }

            var projectIdTyped = CalsaBex.Models.ProjectId.From(projectId.Value);

            CalsaBex.DomainServices.Contracts.GitCommitResponseDto result;
            if (!string.IsNullOrWhiteSpace(repositoryPath))
            {
                // The request body is forwarded unchanged; the service interprets the message and
                // options.
                result = await _gitAppService.CommitByPathAsync(projectIdTyped, repositoryPath, request);
            }
            else
            {
                result = await _gitAppService.CommitAsync(projectIdTyped, request);
            }

            // The service's GitCommitResponseDto is returned with 200 whatever its Success value.
            // 400 is used only for a missing projectId and 500 only for exceptions, and both build
            // the same DTO with Success false, so every outcome has one shape.
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to commit");
            return StatusCode(500, new CalsaBex.DomainServices.Contracts.GitCommitResponseDto
            {
                Success = false,
                ErrorMessage = ex.Message
            });
        }
    }
}
