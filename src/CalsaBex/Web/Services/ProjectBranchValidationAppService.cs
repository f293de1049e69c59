/*
 * Checks a branch name against a project's Git repository and reports whether the branch exists,
 * whether the name is valid, and whether it is free to use. The name must be non-blank. An
 * optional repository path is resolved against the project directory and must lie inside it and
 * exist. The trimmed name then goes through two sequential Git service checks, and availability is
 * derived from both.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using Volo.Abp;

namespace CalsaBex.Web.Services;

/// <summary>
/// Application service for validating Git branch names.
/// </summary>
public sealed class ProjectBranchValidationAppService : IProjectBranchValidationAppService
{
    private readonly IProjectAppService _projects;
    private readonly IGitService _git;

    public ProjectBranchValidationAppService(IProjectAppService projects, IGitService git)
    {
        _projects = projects;
        _git = git;
    }

    /// <summary>
    /// Validates whether a branch name is available in a project repository.
    /// </summary>
    /// <param name="projectId">The project ID owning the repository.</param>
    /// <param name="branchName">The branch name to validate.</param>
    /// <param name="repositoryPath">The optional repository path inside the project.</param>
    /// <returns>Validation result with existence and availability status.</returns>
    /// <exception cref="BusinessException">Thrown when branchName is null or empty.</exception>
    public async Task<BranchValidationResponseDto> ValidateAsync(Guid projectId, string branchName, string? repositoryPath)
    {
        // Blank names are rejected before the project is loaded, so no lookup happens for them.
        if (string.IsNullOrWhiteSpace(branchName))
        {
            throw new BusinessException(
                "PCode.Project.InvalidRequest",
                "Branch name is required",
                logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);
        }

        var project = await _projects.GetAsync(projectId);
        // Without a repository path, the project's own path is used as given, and neither the
        // containment check nor the existence check runs.
        var resolvedRepositoryPath = project.Path;

        if (!string.IsNullOrWhiteSpace(repositoryPath))
        {
            var projectRoot = Path.GetFullPath(project.Path);
            // Relative paths are combined with the project path and both kinds are normalized, so
            // segments such as ".." are resolved before the containment check.
            resolvedRepositoryPath = Path.IsPathRooted(repositoryPath)
                ? Path.GetFullPath(repositoryPath)
                : Path.GetFullPath(Path.Combine(project.Path, repositoryPath));
            // The trailing separator stops sibling folders from passing: with root /srv/app,
            // /srv/app2 does not start with /srv/app/ and is rejected, while /srv/app itself
            // matches the equality test.
            var projectRootWithSeparator = Path.EndsInDirectorySeparator(projectRoot)
                ? projectRoot
                : projectRoot + Path.DirectorySeparatorChar;

            if (!string.Equals(resolvedRepositoryPath, projectRoot, StringComparison.Ordinal) &&
                !resolvedRepositoryPath.StartsWith(projectRootWithSeparator, StringComparison.Ordinal))
            {
                throw new BusinessException(
                    "PCode.Project.InvalidRequest",
                    "Repository path must stay within the project directory",
                    logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);
            }

            if (!Directory.Exists(resolvedRepositoryPath))
            {
                throw new BusinessException(
                    "PCode.Project.InvalidRequest",
                    $"Repository path does not exist: '{repositoryPath}'",
                    logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);
            }
        }

        var normalizedBranchName = branchName.Trim();
        var exists = await _git.BranchExistsAsync(resolvedRepositoryPath, normalizedBranchName);
        var isValid = await _git.IsBranchNameValidAsync(resolvedRepositoryPath, normalizedBranchName);

        // A name is available only if Git accepts it and no branch with that name exists yet.
        return new BranchValidationResponseDto
        {
            Exists = exists,
            IsValid = isValid,
            IsAvailable = isValid && !exists,
            BranchName = normalizedBranchName
        };
    }
}
