/*
 * Runs a quick action command for a stored project: it loads the project by id, resolves a working
 * directory from the project path and an optional sub-path, checks that the directory exists, and
 * passes the command and its parameters to the executor. Every outcome comes back as a response
 * object stamped with the request's correlation id instead of an exception, including a missing
 * project, a missing directory or any thrown error. A sub-path that resolves outside the project
 * folder is pulled back to the project root. The config method always returns the same fixed
 * defaults and no commands.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.Application.Services;

/// <summary>
/// Application service for handling quick action operations.
/// </summary>
[AutoConstructor]
public partial class QuickActionAppService : IQuickActionAppService, IApplicationService
{
    private readonly ILogger<QuickActionAppService> _logger;
    private readonly IQuickActionExecutor _executor;
    private readonly IRepository<Project, ProjectId> _projectRepository;

    /// <summary>
    /// Executes a quick action command.
    /// </summary>
    public async Task<QuickActionResponseDto> ExecuteAsync(QuickActionCommandDto request)
    {
        // Logged before any lookup or validation, so a request that fails later can still be
        // traced by its correlation id.
        _logger.LogInformation(
            "[{CorrelationId}] Quick action request: Command={Command}, ProjectId={ProjectId}, SubPath={SubPath}",
            request.CorrelationId,
            request.Command,
            request.ProjectId,
            request.SubPath);

        try
        {
            // If building the id from the raw value throws, the catch block below turns that into
            // an EXECUTION_FAILED response.
            var projectId = ProjectId.New(request.ProjectId);
            var project = await _projectRepository.FirstOrDefaultAsync(p => p.Id == projectId);
            if (project == null)
            {
                _logger.LogWarning(
                    "[{CorrelationId}] Project not found: {ProjectId}",
                    request.CorrelationId,
                    request.ProjectId);
                // Failure responses use ExitCode -1 and zero execution time because no process was
                // started.
                return new QuickActionResponseDto
                {
                    Success = false,
                    ExitCode = -1,
                    ExecutionTimeMs = 0,
                    CorrelationId = request.CorrelationId,
                    ErrorDetails = new QuickActionErrorDto
                    {
                        Code = "PROJECT_NOT_FOUND",
                        Message = $"Project with ID {request.ProjectId} not found",
                        CorrelationId = request.CorrelationId
                    }
                };
            }

            // Resolve working directory with subPath support
            var workingDirectory = ResolveWorkingDirectory(project.Path, request.SubPath);

            // Validate the resolved working directory exists
            if (!Directory.Exists(workingDirectory))
            {
                // ResolveWorkingDirectory never returns a path outside the project, so reaching
                // here means the requested folder inside the project is missing, or the project
                // folder itself is.
                _logger.LogWarning(
                    "[{CorrelationId}] Working directory does not exist: {WorkingDirectory}",
                    request.CorrelationId,
                    workingDirectory);
                // The code is SUB_PATH_NOT_FOUND even when no sub-path was sent and the project
                // folder itself is absent.
                return new QuickActionResponseDto
                {
                    Success = false,
                    ExitCode = -1,
                    ExecutionTimeMs = 0,
                    CorrelationId = request.CorrelationId,
                    ErrorDetails = new QuickActionErrorDto
                    {
                        Code = "SUB_PATH_NOT_FOUND",
                        Message = $"Working directory does not exist: {workingDirectory}",
                        CorrelationId = request.CorrelationId
                    }
                };
            }

            // Inject resolved subPath into parameters
            var parameters = new Dictionary<string, string>(request.Parameters ?? new Dictionary<string, string>());
            // The caller's dictionary was copied above, so this write leaves request.Parameters
            // untouched. A null Parameters becomes an empty dictionary. Any caller-supplied
            // "subPath" is overwritten with the resolved absolute directory. A whitespace-only
            // SubPath still sets the key, to the project path, because resolution treats it as
            // absent.
            if (!string.IsNullOrEmpty(request.SubPath))
            {
                parameters["subPath"] = workingDirectory;
            }

            // The executor runs in the resolved directory, which is either the project path or a
            // folder under it.
            var result = await _executor.ExecuteAsync(
                request.Command,
                workingDirectory,
                parameters,
                request.CorrelationId);

            // The correlation id comes from the request rather than from the executor's result.
            return new QuickActionResponseDto
            {
                Success = result.Success,
                ExitCode = result.ExitCode,
                Output = result.Output,
                Error = result.Error,
                ExecutionTimeMs = result.ExecutionTimeMs,
                CorrelationId = request.CorrelationId,
                ErrorDetails = result.ErrorDetails
            };
        }
        catch (Exception ex)
        {
            // Any exception from the lookup, the path resolution or the executor is logged with
            // its command. The response carries only a generic message, not the exception text.
            _logger.LogError(ex,
                "[{CorrelationId}] Error executing quick action: {Command}",
                request.CorrelationId,
                request.Command);

            return new QuickActionResponseDto
            {
                Success = false,
                ExitCode = -1,
                ExecutionTimeMs = 0,
                CorrelationId = request.CorrelationId,
                ErrorDetails = new QuickActionErrorDto
                {
                    Code = "EXECUTION_FAILED",
                    Message = "An error occurred while executing the command",
                    CorrelationId = request.CorrelationId
                }
            };
        }
    }

    /// <summary>
    /// Gets available quick action configurations.
    /// </summary>
    public async Task<QuickActionsConfigDto> GetConfigsAsync()
    {
        // Awaits an already completed task, so the method actually runs synchronously.
        await Task.CompletedTask;

        // Returns an empty command list with a 30-second default timeout and a 1,048,576-byte
        // output cap.
        return new QuickActionsConfigDto
        {
            Commands = new List<QuickActionConfigItemDto>(),
            DefaultTimeoutSeconds = 30,
            MaxOutputSizeBytes = 1024 * 1024 // 1MB
        };
    }

    /// <summary>
    /// Resolves the working directory by combining project path with optional subPath.
    /// Validates that the resulting path is within the project directory to prevent directory traversal.
    /// </summary>
    /// <param name="projectPath">The base project path</param>
    /// <param name="subPath">Optional relative subdirectory path</param>
    /// <returns>The resolved absolute working directory path</returns>
    private string ResolveWorkingDirectory(string projectPath, string? subPath)
    {
        // A null, empty or whitespace sub-path returns the project path as stored, without
        // normalizing it.
        if (string.IsNullOrWhiteSpace(subPath))
        {
            return projectPath;
        }

        // GetFullPath collapses "." and ".." segments. If subPath is rooted, Combine returns
        // subPath itself. Example: project "/repo" with subPath "../etc" resolves to "/etc", which
        // the check below rejects.
        var resolvedPath = Path.GetFullPath(Path.Combine(projectPath, subPath));
        var normalizedProjectPath = Path.GetFullPath(projectPath);
        // The trailing separator stops a sibling folder from passing the prefix test. "/repo2"
        // does not start with "/repo/", although it does start with "/repo".
        var projectPrefix = Path.EndsInDirectorySeparator(normalizedProjectPath)
            ? normalizedProjectPath
            : normalizedProjectPath + Path.DirectorySeparatorChar;

        // The path is accepted when it equals the project root or lies under it, comparing without
        // regard to case on every platform.
        if (!resolvedPath.Equals(normalizedProjectPath, StringComparison.OrdinalIgnoreCase)
            && !resolvedPath.StartsWith(projectPrefix, StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogWarning(
                "Resolved path '{ResolvedPath}' is outside project directory '{ProjectPath}'",
                resolvedPath,
                normalizedProjectPath);
            // A path that escapes the project falls back to the project root instead of failing,
            // so the command then runs there.
            return normalizedProjectPath;
        }

        return resolvedPath;
    }
}
