using CalsaBex.Application.Contracts;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using System;
using System.IO;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// API controller for managing projects with AI configurations (catalog-backed sessions).
/// </summary>
[ApiController]
[Route("api/[controller]")]
[AutoConstructor]
public partial class ProjectController : AbpControllerBase
{
    /// <summary>
    /// These are assigned by the constructor that AutoConstructor generates, which is why the class
    /// is partial.
    /// </summary>
    private readonly IProjectAppService _projectAppService;
    private readonly ILogger<ProjectController> _logger;
    private readonly IGitService _gitService;

    /// <summary>
    /// Creates a new project in the catalog DB.
    /// </summary>
    /// <param name="input">The project creation parameters.</param>
    /// <returns>The created project.</returns>
    /// <response code="200">Returns the created project.</response>
    /// <response code="400">If the project name is invalid or already exists.</response>
    [HttpPost]
    public async Task<ProjectDto> CreateAsync(CreateProjectDto input)
    {
        // There is no local try/catch here, so exceptions are left to the framework's exception
        // handling rather than mapped to ErrorDto.
        return await _projectAppService.CreateAsync(input);
    }

    /// <summary>
    /// Updates an existing project's name and/or configuration.
    /// </summary>
    /// <param name="id">The project ID to update.</param>
    /// <param name="input">The update parameters.</param>
    [HttpPut("{id:guid}")]
    public async Task<ProjectDto> UpdateAsync(Guid id, UpdateProjectDto input)
    {
        return await _projectAppService.UpdateAsync(id, input);
    }

    /// <summary>
    /// Deletes a project from the catalog DB.
    /// </summary>
    /// <param name="id">The project ID to delete.</param>
    [HttpDelete("{id:guid}")]
    public async Task DeleteAsync(Guid id)
    {
        await _projectAppService.DeleteAsync(id);
    }

    /// <summary>
    /// Opens the specified project in VS Code.
    /// </summary>
    /// <param name="id">The unique identifier of the project to open in VS Code.</param>
    /// <param name="subPath">
    /// Optional relative sub-path within the project directory to open instead of the project root.
    /// Must resolve to a directory that is contained within the project's root directory.
    /// </param>
    /// <returns>Success or error response indicating the result of the launch operation.</returns>
    /// <response code="200">VS Code was successfully launched.</response>
    /// <response code="400">The project path is invalid or inaccessible, or the sub-path is out of bounds.</response>
    /// <response code="403">Permission denied to launch VS Code.</response>
    /// <response code="404">The specified project does not exist or the sub-path was not found.</response>
    /// <response code="500">Internal server error occurred while launching VS Code.</response>
    [HttpPost("{id:guid}/open-in-vscode")]
    [ProducesResponseType(typeof(VsCodeLaunchResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 403)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<VsCodeLaunchResponseDto>> OpenInVsCodeAsync(
        Guid id,
        [FromQuery] string? subPath = null)
    {
        // Catch order maps failures to status codes: access denied to 403, bad arguments to 400, a
        // missing directory to 400, and anything else to 500. ArgumentException subclasses such as
        // ArgumentNullException also land in the 400 branch. The general catch must stay last.
        try
        {
            var success = await _projectAppService.OpenInVsCodeAsync(id, subPath);
            if (success)
            {
                return Ok(new VsCodeLaunchResponseDto { Success = true, Message = "VS Code launched successfully" });
            }
            // A false result from the service always yields this fixed 400 message, whatever the
            // cause.
            return BadRequest(new ErrorDto { Error = "Invalid project path: The project path does not exist or is not accessible" });
        }
        catch (UnauthorizedAccessException accessEx)
        {
            _logger.LogWarning(accessEx, "Access denied when opening VS Code for project {ProjectId} with subPath {SubPath}", id, subPath);
            return StatusCode(403, new ErrorDto { Error = accessEx.Message });
        }
        catch (ArgumentException argEx)
        {
            _logger.LogWarning(argEx, "Invalid sub-path for project {ProjectId}: {SubPath}", id, subPath);
            return BadRequest(new ErrorDto { Error = argEx.Message });
        }
        catch (DirectoryNotFoundException dirNotFoundEx)
        {
            _logger.LogWarning(dirNotFoundEx, "Sub-path not found for project {ProjectId}: {SubPath}", id, subPath);
            return BadRequest(new ErrorDto { Error = dirNotFoundEx.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to open VS Code for project: {ProjectId}", id);
            // The client gets a fixed message; the exception detail is only logged.
            return StatusCode(500, new ErrorDto { Error = "Failed to launch VS Code: An error occurred while launching VS Code. Please ensure VS Code is installed." });
        }
    }


    /// <summary>
    /// Validates if a branch exists and is valid in the configured Git repository.
    /// </summary>
    /// <param name="id">The project ID.</param>
    /// <param name="branchName">The branch name to validate.</param>
    /// <param name="repositoryPath">Optional relative child path for a multi-repo workspace.</param>
    /// <returns>Information about the branch validation results.</returns>
    /// <response code="200">Returns branch validation results.</response>
    /// <response code="404">If the project or Git repository is not found.</response>
    /// <response code="400">If the branch name is empty or invalid.</response>
    [HttpGet("{id:guid}/branches/validate")]
    [ProducesResponseType(typeof(BranchValidationResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [Produces("application/json")]
    public async Task<ActionResult<BranchValidationResponseDto>> ValidateBranchAsync(Guid id, [FromQuery] string branchName, [FromQuery] string? repositoryPath = null)
    {
        // Whitespace-only names are rejected before any project lookup or git call.
        if (string.IsNullOrWhiteSpace(branchName))
        {
            return BadRequest(new ErrorDto { Error = "Branch name is required" });
        }

        try
        {
            // Any exception from the lookup or from the git calls below falls to the catch at the
            // end and is returned as 500 with the exception message.
            var project = await _projectAppService.GetAsync(id);

            var resolvedRepositoryPath = project.Path;
            if (!string.IsNullOrWhiteSpace(repositoryPath))
            {
                // The stored root is normalized the same way so both sides of the prefix
                // comparison use the same form, even if project.Path is relative or contains "..".
                var normalizedRootPath = Path.GetFullPath(project.Path);
                // Path.Combine returns repositoryPath unchanged when it is rooted, so absolute
                // inputs are checked by the same prefix test. GetFullPath collapses ".." segments
                // before that test.
                resolvedRepositoryPath = Path.GetFullPath(Path.Combine(project.Path, repositoryPath));
                // A root such as "/" or "C:\" already ends in a separator; adding another would
                // make every child fail the prefix check.
                var rootPrefix = Path.EndsInDirectorySeparator(normalizedRootPath) ? normalizedRootPath : normalizedRootPath + Path.DirectorySeparatorChar;
                // Appending a separator to the resolved path lets the root itself pass
                // (repositoryPath "." resolves to the root). Checking against a
                // separator-terminated prefix stops sibling folders from matching. Example: root
                // "/work/app" and "../app2" give "/work/app2/", which does not start with
                // "/work/app/". Ordinal comparison is case-sensitive, so a path that differs from
                // the root only in letter case is rejected.
                if (!(resolvedRepositoryPath + Path.DirectorySeparatorChar).StartsWith(rootPrefix, StringComparison.Ordinal))
                {
                    return BadRequest(new ErrorDto { Error = "Repository path must stay within the project directory" });
                }

                if (!Directory.Exists(resolvedRepositoryPath))
                {
                    return BadRequest(new ErrorDto { Error = $"Repository path does not exist: '{repositoryPath}'" });
                }
            }

            // The trimmed name is the one passed to both git checks and echoed back, so the caller
            // sees exactly what was evaluated.
            var normalizedBranchName = branchName.Trim();
            var exists = await _gitService.BranchExistsAsync(resolvedRepositoryPath, normalizedBranchName);
            // Both checks always run. A branch is reported available only when its name is valid
            // and it does not exist yet.
            var isValid = await _gitService.IsBranchNameValidAsync(resolvedRepositoryPath, normalizedBranchName);

            return Ok(new BranchValidationResponseDto
            {
                Exists = exists,
                IsValid = isValid,
                IsAvailable = isValid && !exists, // Available for creation if valid and doesn't exist
                BranchName = normalizedBranchName
            });
        }
        catch (Exception ex)
        {
            // A null repositoryPath is logged as "." because the project root was used.
            _logger.LogError(ex, "Failed to validate branch {BranchName} for project {ProjectId} and repositoryPath {RepositoryPath}", branchName, id, repositoryPath ?? ".");
            // The raw exception message is returned to the caller.
            return StatusCode(500, new ErrorDto { Error = $"Failed to validate branch: {ex.Message}" });
        }
    }


    /// <summary>
    /// Validates if a directory path is valid for project configuration.
    /// </summary>
    /// <param name="path">The path to validate.</param>
    /// <returns>Validation result with path details.</returns>
    /// <response code="200">Path validation completed successfully.</response>
    /// <response code="400">Path parameter is required.</response>
    /// <response code="500">Internal server error during path validation.</response>
    [HttpGet("validate-path")]
    [ProducesResponseType(typeof(PathValidationResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<PathValidationResponseDto>> ValidatePathAsync([FromQuery] string path)
    {
        // Blank paths are rejected with 400 before the application service is called.
        if (string.IsNullOrWhiteSpace(path))
        {
            return BadRequest(new ErrorDto { Error = "Path parameter is required" });
        }

        try
        {
            var result = await _projectAppService.ValidatePathAsync(path);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to validate path: {Path}", path);
            return StatusCode(500, new ErrorDto { Error = $"Failed to validate path: {ex.Message}" });
        }
    }

    /// <summary>
    /// Scans the specified directory for Git repositories (recursively up to the root path).
    /// </summary>
    /// <param name="request">The scan request containing the root path.</param>
    /// <returns>List of detected Git repository root paths.</returns>
    /// <response code="200">Returns the list of detected Git repositories.</response>
    /// <response code="400">If the root path is invalid or outside the user's home directory.</response>
    [HttpPost("scan-git-repos")]
    [ProducesResponseType(typeof(ScanGitReposResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ScanGitReposResponseDto>> ScanGitReposAsync([FromBody] ScanGitReposRequestDto request)
    {
        // The null body check must come first. Past it, request.RootPath can be read safely,
        // including in the catch below.
        if (request == null || string.IsNullOrWhiteSpace(request.RootPath))
        {
            return BadRequest(new ErrorDto { Error = "RootPath is required" });
        }

        try
        {
            var result = await _projectAppService.ScanGitReposAsync(request);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to scan Git repositories for path: {RootPath}", request.RootPath);
            return StatusCode(500, new ErrorDto { Error = $"Failed to scan Git repositories: {ex.Message}" });
        }
    }


    /// <summary>
    /// Validates MonoSpecs configuration for a project path.
    /// </summary>
    /// <param name="request">The validation request containing the project path.</param>
    /// <returns>Validation result indicating which specs were discovered and whether mandatory specs are missing.</returns>
    /// <response code="200">Returns validation results.</response>
    /// <response code="400">If the project path is invalid or spec discovery fails.</response>
    [HttpPost("validate-monospecs")]
    [ProducesResponseType(typeof(ValidateMonoSpecsResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ValidateMonoSpecsResponseDto>> ValidateMonoSpecsConfigAsync([FromBody] ValidateMonoSpecsRequestDto request)
    {
        // As above, request is non-null in the catch, so ProjectPath can be logged.
        if (request == null || string.IsNullOrWhiteSpace(request.ProjectPath))
        {
            return BadRequest(new ErrorDto { Error = "ProjectPath is required" });
        }

        try
        {
            var result = await _projectAppService.ValidateMonoSpecsConfigAsync(request);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to validate MonoSpecs configuration for path {ProjectPath}", request.ProjectPath);
            return StatusCode(500, new ErrorDto { Error = $"Failed to validate MonoSpecs configuration: {ex.Message}" });
        }
    }

    /// <summary>
    /// Returns project metadata, moderation summary, and the latest stored digest for the Project Knowledge tab.
    /// </summary>
    [HttpGet("{id:guid}/knowledge/overview")]
    [ProducesResponseType(typeof(ProjectKnowledgeOverviewDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 409)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ProjectKnowledgeOverviewDto>> GetKnowledgeOverviewAsync(Guid id)
    {
        try
        {
            var result = await _projectAppService.GetKnowledgeOverviewAsync(id);
            return Ok(result);
        }
        catch (Volo.Abp.BusinessException businessException) when (businessException.Code == "PCode.Project.NotFound")
        {
            _logger.LogWarning(businessException, "Knowledge overview requested for missing project {ProjectId}", id);
            return NotFound(CreateKnowledgeError(businessException.Message, businessException.Code!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load project knowledge overview for project {ProjectId}", id);
            // A fixed message and code are returned; the exception itself is only logged.
            return StatusCode(500, CreateKnowledgeError("Failed to load project knowledge overview.", "PCode.ProjectKnowledge.LoadFailed"));
        }
    }

    /// <summary>
    /// Returns the graph of confirmed project-scoped memories plus any explicit links, and an ordered
    /// Markdown path from each summary epic to that epic's explicit graph neighbors one hop away.
    /// When the latest digest has requirements but no topic summaries yet, one extra arc may bridge
    /// the newest requirement to the newest stored project memory (at least two project-scoped nodes
    /// are required before that bridge is considered). Older requirements use that same single bridge
    /// whenever another strong link within the allowed radius is missing. Requirements are also
    /// asked to sit as close to their assigned epic as the model allows when arranging the canvas.
    /// </summary>
    [HttpGet("{id:guid}/knowledge/graph")]
    [ProducesResponseType(typeof(ProjectKnowledgeGraphDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 409)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ProjectKnowledgeGraphDto>> GetKnowledgeGraphAsync(Guid id)
    {
        try
        {
            var result = await _projectAppService.GetKnowledgeGraphAsync(id);
            return Ok(result);
        }
        catch (Volo.Abp.BusinessException businessException) when (businessException.Code == "PCode.Project.NotFound")
        {
            _logger.LogWarning(businessException, "Knowledge graph requested for missing project {ProjectId}", id);
            return NotFound(CreateKnowledgeError(businessException.Message, businessException.Code!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load project knowledge graph for project {ProjectId}", id);
            return StatusCode(500, CreateKnowledgeError("Failed to load project knowledge graph.", "PCode.ProjectKnowledge.GraphLoadFailed"));
        }
    }

    /// <summary>
    /// Accepts a single project-scoped memory that is currently a candidate or a draft.
    /// </summary>
    [HttpPost("{id:guid}/knowledge/memories/{memoryId}/accept")]
    [ProducesResponseType(typeof(ProjectKnowledgeModerationResultDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 409)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public Task<ActionResult<ProjectKnowledgeModerationResultDto>> AcceptKnowledgeMemoryAsync(Guid id, string memoryId)
    {
        // The lambda captures id and memoryId and is not invoked until the helper has validated
        // memoryId.
        return HandleKnowledgeMutationAsync(
            id,
            memoryId,
            "accept",
            () => _projectAppService.AcceptKnowledgeMemoryAsync(id, memoryId));
    }

    /// <summary>
    /// Restores a single project-scoped Auto-managed memory back to candidate state.
    /// </summary>
    [HttpPost("{id:guid}/knowledge/memories/{memoryId}/restore-candidate")]
    [ProducesResponseType(typeof(ProjectKnowledgeModerationResultDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 409)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public Task<ActionResult<ProjectKnowledgeModerationResultDto>> RestoreKnowledgeMemoryCandidateAsync(Guid id, string memoryId)
    {
        return HandleKnowledgeMutationAsync(
            id,
            memoryId,
            "restore-candidate",
            () => _projectAppService.RestoreKnowledgeMemoryCandidateAsync(id, memoryId));
    }

    /// <summary>
    /// Deletes a single project-scoped manual candidate memory so it disappears from Project Knowledge entirely.
    /// </summary>
    [HttpDelete("{id:guid}/knowledge/memories/{memoryId}")]
    [ProducesResponseType(typeof(ProjectKnowledgeModerationResultDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 409)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public Task<ActionResult<ProjectKnowledgeModerationResultDto>> DeleteKnowledgeMemoryAsync(Guid id, string memoryId)
    {
        return HandleKnowledgeMutationAsync(
            id,
            memoryId,
            "delete",
            () => _projectAppService.DeleteKnowledgeMemoryAsync(id, memoryId));
    }

    /// <summary>
    /// Shared error mapping for the memory moderation endpoints. MemoryIdRequired maps to 400, and
    /// both project and memory not found map to 404. MemoryOutOfScope maps to 409. Any other
    /// exception, including a BusinessException with an unlisted code, becomes 500 with the
    /// MutationFailed code.
    /// </summary>
    private async Task<ActionResult<ProjectKnowledgeModerationResultDto>> HandleKnowledgeMutationAsync(
        Guid projectId,
        string memoryId,
        string operationName,
        Func<Task<ProjectKnowledgeModerationResultDto>> action)
    {
        // This runs before the action is invoked, so a blank id never reaches the application
        // service. A whitespace-only route value such as an encoded space is rejected here.
        if (string.IsNullOrWhiteSpace(memoryId))
        {
            _logger.LogWarning(
                "Rejected project knowledge {Operation} because memoryId was empty for project {ProjectId}",
                operationName,
                projectId);
            // This uses the same code as the service-side MemoryIdRequired mapping below, so
            // clients see one code whichever layer rejects the id.
            return BadRequest(CreateKnowledgeError("Memory id is required.", "PCode.ProjectKnowledge.MemoryIdRequired"));
        }

        try
        {
            var result = await action();
            return Ok(result);
        }
        catch (Volo.Abp.BusinessException businessException) when (businessException.Code == "PCode.Project.NotFound")
        {
            _logger.LogWarning(
                businessException,
                "Rejected project knowledge {Operation} for missing project {ProjectId}",
                operationName,
                projectId);
            // The exception filter guarantees Code is non-null here, which is what the
            // null-forgiving operator relies on.
            return NotFound(CreateKnowledgeError(businessException.Message, businessException.Code!));
        }
        catch (Volo.Abp.BusinessException businessException) when (businessException.Code == "PCode.ProjectKnowledge.MemoryNotFound")
        {
            _logger.LogWarning(
                businessException,
                "Rejected project knowledge {Operation} because memory {MemoryId} was not found in project {ProjectId}",
                operationName,
                memoryId,
                projectId);
            return NotFound(CreateKnowledgeError(businessException.Message, businessException.Code!));
        }
        catch (Volo.Abp.BusinessException businessException) when (businessException.Code == "PCode.ProjectKnowledge.MemoryOutOfScope")
        {
            _logger.LogWarning(
                businessException,
                "Rejected project knowledge {Operation} because memory {MemoryId} is outside project {ProjectId}",
                operationName,
                memoryId,
                projectId);
            return Conflict(CreateKnowledgeError(businessException.Message, businessException.Code!));
        }
        catch (Volo.Abp.BusinessException businessException) when (businessException.Code == "PCode.ProjectKnowledge.MemoryIdRequired")
        {
            _logger.LogWarning(
                businessException,
                "Rejected project knowledge {Operation} because memoryId was missing for project {ProjectId}",
                operationName,
                projectId);
            return BadRequest(CreateKnowledgeError(businessException.Message, businessException.Code!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to {Operation} knowledge memory {MemoryId} for project {ProjectId}", operationName, memoryId, projectId);
            // operationName forms the client message. For "accept" it reads "Failed to accept
            // project knowledge memory." Exception detail goes only to the log.
            return StatusCode(500, CreateKnowledgeError($"Failed to {operationName} project knowledge memory.", "PCode.ProjectKnowledge.MutationFailed"));
        }
    }

    /// <summary>
    /// The code is nullable so the type accepts callers without one. Every call shown passes a
    /// fixed code or one guaranteed by an exception filter.
    /// </summary>
    private static ErrorDto CreateKnowledgeError(string error, string? code)
    {
        return new ErrorDto
        {
            Error = error,
            ErrorCode = code
        };
    }
}
