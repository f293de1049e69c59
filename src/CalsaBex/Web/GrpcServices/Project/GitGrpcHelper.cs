/*
 * Validates git requests arriving from gRPC and routes each one to the matching git app service
 * call. The project-root or by-path variant is chosen by whether a repository path was given.
 * Status reads accept a project id, a path or both. When a monitoring policy is registered, status
 * reads first load its settings and reject a caller whose auto-refresh flag disagrees with them.
 * Commit, push, pull, rebase and staging calls require a non-empty project id, and batch calls
 * validate the whole request in RequireBatch.
 */
using Grpc.Core;
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class GitGrpcHelper
{
    private readonly IGitAppService _git;
    /// <summary>
    /// Optional; when it is null, the status path skips both settings loading and the auto-refresh
    /// conflict check.
    /// </summary>
    private readonly IProjectGitMonitoringPolicy? _monitoringPolicy;

    public GitGrpcHelper(IGitAppService git, IProjectGitMonitoringPolicy? monitoringPolicy = null)
    {
        _git = git;
        _monitoringPolicy = monitoringPolicy;
    }

    public async Task<GitStatusDto> GetStatusAsync(Guid? projectId, string? repositoryPath,
        bool forceRefresh, bool? gitAutoRefreshEnabled, CancellationToken ct)
    {
        // Guid.Empty counts as no project, so a zero GUID with a blank path is rejected just like
        // two missing values.
        var hasProject = projectId.HasValue && projectId.Value != Guid.Empty;
        if (!hasProject && string.IsNullOrWhiteSpace(repositoryPath))
            throw new BusinessException("INVALID_PROJECT_ID", "projectId or repositoryPath must be provided");

        // The policy is consulted when a project is named or the caller sent an auto-refresh flag;
        // a path-only request without the flag skips it.
        if (_monitoringPolicy is not null && (hasProject || gitAutoRefreshEnabled.HasValue))
        {
            try
            {
                await _monitoringPolicy.EnsureInitializedAsync(ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                throw new BusinessException("GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED",
                    "Git monitoring settings could not be loaded.");
            }

            // For example, a caller sending true while the policy is disabled gets
            // GIT_MONITORING_SETTINGS_CONFLICT, carrying gitAutoRefreshEnabled=false as the
            // server's current setting.
            if (gitAutoRefreshEnabled.HasValue && gitAutoRefreshEnabled.Value != _monitoringPolicy.IsEnabled)
            {
                throw new BusinessException("GIT_MONITORING_SETTINGS_CONFLICT")
                    .WithData("gitAutoRefreshEnabled", _monitoringPolicy.IsEnabled);
            }
        }

        try
        {
            // A project without a path reads the project root, and a project with a path reads
            // that repository under the project. A path alone uses the overload that takes no
            // forceRefresh flag.
            var status = hasProject
                ? string.IsNullOrWhiteSpace(repositoryPath)
                    ? await _git.GetStatusAsync(ProjectId.From(projectId!.Value), forceRefresh)
                    : await _git.GetStatusByPathAsync(ProjectId.From(projectId!.Value), repositoryPath, forceRefresh)
                : await _git.GetStatusByPathAsync(repositoryPath!);
            // A null status becomes GIT_STATUS_UNAVAILABLE; only the project-root lookup gets the
            // shorter message.
            return status is not null
                ? status
                : throw new BusinessException("GIT_STATUS_UNAVAILABLE",
                    !hasProject
                        ? "Git repository not found, invalid, or status query failed"
                        : string.IsNullOrWhiteSpace(repositoryPath)
                            ? "Git repository not found or invalid"
                            : "Git repository not found, invalid, or status query failed");
        }
        catch (GitStatusNotLoadedException ex)
        {
            // Only the status lookup is inside this try, so the validation exceptions above pass
            // through untouched and only GitStatusNotLoadedException is translated here.
            throw new BusinessException("GIT_STATUS_NOT_LOADED", ex.Message);
        }
    }

    /// <summary>
    /// A null branch throws, so despite the nullable return type this method only completes with a
    /// non-null string; the project id is not checked for Guid.Empty here.
    /// </summary>
    public async Task<string?> GetBranchAsync(Guid projectId) =>
        await _git.GetBranchAsync(ProjectId.From(projectId))
        ?? throw new BusinessException("GIT_STATUS_UNAVAILABLE", "Git repository not found");

    public Task<GitCommitResponseDto> CommitAsync(Guid? projectId, string? repositoryPath, GitCommitRequestDto request)
    {
        // A project id is required even when a repository path is given, because the by-path
        // variants also take the project.
        var resolvedProject = RequireProject(projectId);

        return string.IsNullOrWhiteSpace(repositoryPath)
            ? _git.CommitAsync(resolvedProject, request)
            : _git.CommitByPathAsync(resolvedProject, repositoryPath, request);
    }

    public Task<GitRemoteSyncResponseDto> PushAsync(Guid? projectId, string? repositoryPath)
    {
        var resolvedProject = RequireProject(projectId);
        return string.IsNullOrWhiteSpace(repositoryPath)
            ? _git.PushAsync(resolvedProject)
            : _git.PushByPathAsync(resolvedProject, repositoryPath);
    }

    public Task<GitRemoteSyncResponseDto> PullAsync(Guid? projectId, string? repositoryPath)
    {
        var resolvedProject = RequireProject(projectId);
        return string.IsNullOrWhiteSpace(repositoryPath)
            ? _git.PullAsync(resolvedProject)
            : _git.PullByPathAsync(resolvedProject, repositoryPath);
    }

    public Task<GitRebaseResponseDto> RebaseAsync(Guid? projectId, string? repositoryPath)
    {
        var resolvedProject = RequireProject(projectId);
        return string.IsNullOrWhiteSpace(repositoryPath)
            ? _git.RebaseAsync(resolvedProject)
            : _git.RebaseByPathAsync(resolvedProject, repositoryPath);
    }

    public Task<GitBatchRemoteSyncResponseDto> PushBatchAsync(GitBatchOperationRequestDto request)
    {
        var resolved = RequireBatch(request);
        return _git.PushBatchAsync(resolved.ProjectId, resolved.RepositoryPaths);
    }

    public Task<GitBatchRemoteSyncResponseDto> PullBatchAsync(GitBatchOperationRequestDto request)
    {
        var resolved = RequireBatch(request);
        return _git.PullBatchAsync(resolved.ProjectId, resolved.RepositoryPaths);
    }

    public Task<GitBatchRebaseResponseDto> RebaseBatchAsync(GitBatchOperationRequestDto request)
    {
        var resolved = RequireBatch(request);
        return _git.RebaseBatchAsync(resolved.ProjectId, resolved.RepositoryPaths);
    }

    public Task<bool> StageFileAsync(Guid? projectId, string? repositoryPath, string filePath) =>
        FileOperationAsync(projectId, repositoryPath, filePath, _git.StageFileAsync, _git.StageFileByPathAsync);

    public Task<bool> UnstageFileAsync(Guid? projectId, string? repositoryPath, string filePath) =>
        FileOperationAsync(projectId, repositoryPath, filePath, _git.UnstageFileAsync, _git.UnstageFileByPathAsync);

    public Task<int> StageAllAsync(Guid? projectId, string? repositoryPath) =>
        AllOperationAsync(projectId, repositoryPath, _git.StageAllAsync, _git.StageAllByPathAsync);

    public Task<int> UnstageAllAsync(Guid? projectId, string? repositoryPath) =>
        AllOperationAsync(projectId, repositoryPath, _git.UnstageAllAsync, _git.UnstageAllByPathAsync);

    /// <summary>
    /// Shared guard for single-repository operations: a null id and Guid.Empty both fail with
    /// PCode.Git.InvalidRequest.
    /// </summary>
    private static ProjectId RequireProject(Guid? projectId) =>
        projectId.HasValue && projectId.Value != Guid.Empty
            ? ProjectId.From(projectId.Value)
            : throw new BusinessException("PCode.Git.InvalidRequest", "projectId must be provided");

    private static (ProjectId ProjectId, IReadOnlyList<string> RepositoryPaths) RequireBatch(
        GitBatchOperationRequestDto request)
    {
        // The null-conditional also rejects a null request, which gives the same projectId error
        // before the path list is checked.
        if (request?.ProjectId is null || request.ProjectId.Value == Guid.Empty)
            throw new BusinessException("PCode.Git.InvalidRequest", "projectId must be provided");
        // An empty list is rejected, so every batch call names at least one repository.
        if (request.RepositoryPaths is null || request.RepositoryPaths.Count == 0)
            throw new BusinessException("PCode.Git.InvalidRequest", "repositoryPaths must contain at least one path");

        return (ProjectId.From(request.ProjectId.Value), request.RepositoryPaths);
    }

    private static Task<bool> FileOperationAsync(
        Guid? projectId,
        string? repositoryPath,
        string filePath,
        Func<ProjectId, string, Task<bool>> projectRoot,
        Func<ProjectId, string, string, Task<bool>> byPath)
    {
        // The file path is checked before the project id, so a request missing both reports the
        // empty file path.
        if (string.IsNullOrWhiteSpace(filePath))
            throw new BusinessException("PCode.Git.InvalidRequest", "File path cannot be empty");

        var resolvedProject = RequireProject(projectId);
        // projectRoot and byPath are the app service methods bound by the public wrappers, for
        // example StageFileAsync and StageFileByPathAsync.
        return string.IsNullOrWhiteSpace(repositoryPath)
            ? projectRoot(resolvedProject, filePath)
            : byPath(resolvedProject, repositoryPath, filePath);
    }

    private static Task<int> AllOperationAsync(
        Guid? projectId,
        string? repositoryPath,
        Func<ProjectId, Task<int>> projectRoot,
        Func<ProjectId, string, Task<int>> byPath)
    {
        var resolvedProject = RequireProject(projectId);
        return string.IsNullOrWhiteSpace(repositoryPath)
            ? projectRoot(resolvedProject)
            : byPath(resolvedProject, repositoryPath);
    }
}
