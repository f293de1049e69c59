using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Git application service interface.
/// Provides Git operations through the Application layer.
/// </summary>
public interface IGitAppService : IApplicationService, IRemoteService
{
    /// <summary>
    /// Gets the current Git status for a project.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="forceRefresh">Whether to force a remote refresh (default false).</param>
    /// <returns>The Git status.</returns>
    Task<GitStatusDto> GetStatusAsync(ProjectId projectId, bool forceRefresh = false);

    /// <summary>
    /// Gets the current branch name.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <returns>The branch name.</returns>
    Task<string> GetBranchAsync(ProjectId projectId);

    /// <summary>
    /// Gets the most recent remote Git refresh summary.
    /// </summary>
    Task<RecentChangedRemotesResponseDto> GetRecentChangedRemotesAsync();

    /// <summary>
    /// Stages a single file by project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="filePath">The relative path of the file to stage.</param>
    /// <returns>True if the file was successfully staged.</returns>
    Task<bool> StageFileAsync(ProjectId projectId, string filePath);

    /// <summary>
    /// Unstages a single file by project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="filePath">The relative path of the file to unstage.</param>
    /// <returns>True if the file was successfully unstaged.</returns>
    Task<bool> UnstageFileAsync(ProjectId projectId, string filePath);

    /// <summary>
    /// Stages all modified files by project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <returns>The number of files staged.</returns>
    Task<int> StageAllAsync(ProjectId projectId);

    /// <summary>
    /// Unstages all staged files by project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <returns>The number of files unstaged.</returns>
    Task<int> UnstageAllAsync(ProjectId projectId);

    /// <summary>
    /// Gets the diff of one file of the project root (staged: index against HEAD); null when the
    /// file is neither on disk nor changed.
    /// </summary>
    Task<GitDiffDto?> GetDiffAsync(ProjectId projectId, string filePath, bool staged);

    /// <summary>
    /// Gets the diff of one file of a repository inside the project.
    /// </summary>
    Task<GitDiffDto?> GetDiffByPathAsync(ProjectId projectId, string repositoryPath, string filePath, bool staged);

    /// <summary>
    /// Commits staged changes by project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="request">The commit request containing message and files.</param>
    /// <returns>The commit response with the commit ID and summary.</returns>
    Task<GitCommitResponseDto> CommitAsync(ProjectId projectId, GitCommitRequestDto request);

    /// <summary>
    /// Pushes committed changes to the remote by project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <returns>The remote sync response.</returns>
    Task<GitRemoteSyncResponseDto> PushAsync(ProjectId projectId);

    /// <summary>
    /// Pulls the latest changes from the remote by project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <returns>The remote sync response.</returns>
    Task<GitRemoteSyncResponseDto> PullAsync(ProjectId projectId);

    /// <summary>
    /// Rebases the current local branch onto the configured remote tracking branch by project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <returns>The rebase response.</returns>
    Task<GitRebaseResponseDto> RebaseAsync(ProjectId projectId);

    /// <summary>
    /// Gets the current Git status for a repository path.
    /// </summary>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <returns>The Git status.</returns>
    Task<GitStatusDto> GetStatusByPathAsync(string repositoryPath);

    /// <summary>
    /// Gets the current Git status for a repository path and project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <param name="forceRefresh">Whether to force a remote refresh (default false).</param>
    /// <returns>The Git status.</returns>
    Task<GitStatusDto> GetStatusByPathAsync(
        ProjectId projectId,
        string repositoryPath,
        bool forceRefresh = false);

    /// <summary>
    /// Stages a single file by repository path.
    /// </summary>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <param name="filePath">The relative path of the file to stage.</param>
    /// <returns>True if the file was successfully staged.</returns>
    Task<bool> StageFileByPathAsync(string repositoryPath, string filePath);

    /// <summary>
    /// Stages a single file by repository path and project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <param name="filePath">The relative path of the file to stage.</param>
    /// <returns>True if the file was successfully staged.</returns>
    Task<bool> StageFileByPathAsync(ProjectId projectId, string repositoryPath, string filePath);

    /// <summary>
    /// Stages all modified files by repository path.
    /// </summary>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <returns>The number of files staged.</returns>
    Task<int> StageAllByPathAsync(string repositoryPath);

    /// <summary>
    /// Stages all modified files by repository path and project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <returns>The number of files staged.</returns>
    Task<int> StageAllByPathAsync(ProjectId projectId, string repositoryPath);

    /// <summary>
    /// Unstages a single file by repository path.
    /// </summary>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <param name="filePath">The relative path of the file to unstage.</param>
    /// <returns>True if the file was successfully unstaged.</returns>
    Task<bool> UnstageFileByPathAsync(string repositoryPath, string filePath);

    /// <summary>
    /// Unstages a single file by repository path and project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <param name="filePath">The relative path of the file to unstage.</param>
    /// <returns>True if the file was successfully unstaged.</returns>
    Task<bool> UnstageFileByPathAsync(ProjectId projectId, string repositoryPath, string filePath);

    /// <summary>
    /// Unstages all staged files by repository path.
    /// </summary>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <returns>The number of files unstaged.</returns>
    Task<int> UnstageAllByPathAsync(string repositoryPath);

    /// <summary>
    /// Unstages all staged files by repository path and project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <returns>The number of files unstaged.</returns>
    Task<int> UnstageAllByPathAsync(ProjectId projectId, string repositoryPath);

    /// <summary>
    /// Commits staged changes by repository path.
    /// </summary>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <param name="request">The commit request containing message and files.</param>
    /// <returns>The commit response with the commit ID and summary.</returns>
    Task<GitCommitResponseDto> CommitByPathAsync(string repositoryPath, GitCommitRequestDto request);

    /// <summary>
    /// Commits staged changes by repository path and project ID.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <param name="request">The commit request containing message and files.</param>
    /// <returns>The commit response with the commit ID and summary.</returns>
    Task<GitCommitResponseDto> CommitByPathAsync(
        ProjectId projectId,
        string repositoryPath,
        GitCommitRequestDto request);

    /// <summary>
    /// Pushes committed changes to the remote by repository path.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <returns>The remote sync response.</returns>
    Task<GitRemoteSyncResponseDto> PushByPathAsync(ProjectId projectId, string repositoryPath);

    /// <summary>
    /// Pulls the latest changes from the remote by repository path.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <returns>The remote sync response.</returns>
    Task<GitRemoteSyncResponseDto> PullByPathAsync(ProjectId projectId, string repositoryPath);

    /// <summary>
    /// Rebases the current local branch onto the configured remote tracking branch by repository path.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPath">The path to the Git repository.</param>
    /// <returns>The rebase response.</returns>
    Task<GitRebaseResponseDto> RebaseByPathAsync(ProjectId projectId, string repositoryPath);

    /// <summary>
    /// Pushes committed changes to the remote for multiple repository paths.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPaths">The repository paths to synchronize.</param>
    /// <returns>The batch remote sync response.</returns>
    Task<GitBatchRemoteSyncResponseDto> PushBatchAsync(
        ProjectId projectId,
        IEnumerable<string> repositoryPaths);

    /// <summary>
    /// Pulls the latest changes from the remote for multiple repository paths.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPaths">The repository paths to synchronize.</param>
    /// <returns>The batch remote sync response.</returns>
    Task<GitBatchRemoteSyncResponseDto> PullBatchAsync(
        ProjectId projectId,
        IEnumerable<string> repositoryPaths);

    /// <summary>
    /// Rebases the current local branch onto the configured remote tracking branch for multiple repository paths.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="repositoryPaths">The repository paths to rebase.</param>
    /// <returns>The batch rebase response.</returns>
    Task<GitBatchRebaseResponseDto> RebaseBatchAsync(
        ProjectId projectId,
        IEnumerable<string> repositoryPaths);
}
