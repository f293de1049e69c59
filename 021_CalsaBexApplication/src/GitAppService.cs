using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Git operations for projects. A project operation runs on the project folder; a path operation
/// with a project runs on a repository inside that folder (a relative path is taken from the
/// project root, "." or blank is the root itself); a path operation without a project runs on
/// the path as given. The work is done by the domain git service.
/// </summary>
public class GitAppService : ApplicationService, IGitAppService
{
    private const string ProjectNotFoundCode = "PROJECT_NOT_FOUND";
    private const string RepositoryOutsideProjectCode = "GIT_REPOSITORY_OUTSIDE_PROJECT";

    private readonly IGitService _gitService;
    private readonly IProjectRepository _projectRepository;
    private readonly IGrainFactory _grainFactory;

    public GitAppService(IGitService gitService, IProjectRepository projectRepository, IGrainFactory grainFactory)
    {
        _gitService = gitService;
        _projectRepository = projectRepository;
        _grainFactory = grainFactory;
    }

    /// <summary>The status is always read from the working tree, so it is fresh either way.</summary>
    public async Task<GitStatusDto> GetStatusAsync(ProjectId projectId, bool forceRefresh = false) =>
        await _gitService.GetRepositoryStatusAsync(await ResolveRepositoryAsync(projectId, null));

    public async Task<string> GetBranchAsync(ProjectId projectId) =>
        await _gitService.GetCurrentBranchAsync(await ResolveRepositoryAsync(projectId, null));

    public async Task<RecentChangedRemotesResponseDto> GetRecentChangedRemotesAsync()
    {
        var entries = await _grainFactory.GetRecentChangedRepoGrain().GetAsync();
        return new RecentChangedRemotesResponseDto
        {
            Items = entries
                .OrderByDescending(entry => entry.LastChangedAtUtc)
                .Select(entry => new RecentChangedRemoteDto
                {
                    RemoteUrl = entry.RemoteUrl,
                    DisplayName = entry.DisplayName,
                    Host = entry.Host,
                    IsGitHub = entry.IsGitHub,
                    LastChangedAtUtc = entry.LastChangedAtUtc
                })
                .ToList()
        };
    }

    public async Task<bool> StageFileAsync(ProjectId projectId, string filePath) =>
        await _gitService.StageFileAsync(await ResolveRepositoryAsync(projectId, null), filePath);

    public async Task<bool> UnstageFileAsync(ProjectId projectId, string filePath) =>
        await _gitService.UnstageFileAsync(await ResolveRepositoryAsync(projectId, null), filePath);

    public async Task<int> StageAllAsync(ProjectId projectId) =>
        await _gitService.StageAllAsync(await ResolveRepositoryAsync(projectId, null));

    public async Task<int> UnstageAllAsync(ProjectId projectId) =>
        await _gitService.UnstageAllAsync(await ResolveRepositoryAsync(projectId, null));

    public async Task<GitDiffDto?> GetDiffAsync(ProjectId projectId, string filePath, bool staged) =>
        await DiffCoreAsync(await ResolveRepositoryAsync(projectId, null), filePath, staged);

    public async Task<GitDiffDto?> GetDiffByPathAsync(ProjectId projectId, string repositoryPath, string filePath, bool staged) =>
        await DiffCoreAsync(await ResolveRepositoryAsync(projectId, repositoryPath), filePath, staged);

    public async Task<GitCommitResponseDto> CommitAsync(ProjectId projectId, GitCommitRequestDto request) =>
        await CommitCoreAsync(await ResolveRepositoryAsync(projectId, null), request);

    public async Task<GitRemoteSyncResponseDto> PushAsync(ProjectId projectId) =>
        await _gitService.PushAsync(await ResolveRepositoryAsync(projectId, null));

    public async Task<GitRemoteSyncResponseDto> PullAsync(ProjectId projectId) =>
        await _gitService.PullAsync(await ResolveRepositoryAsync(projectId, null));

    public async Task<GitRebaseResponseDto> RebaseAsync(ProjectId projectId) =>
        await _gitService.RebaseAsync(await ResolveRepositoryAsync(projectId, null));

    public Task<GitStatusDto> GetStatusByPathAsync(string repositoryPath) =>
        _gitService.GetRepositoryStatusAsync(RequirePath(repositoryPath));

    public async Task<GitStatusDto> GetStatusByPathAsync(ProjectId projectId, string repositoryPath, bool forceRefresh = false) =>
        await _gitService.GetRepositoryStatusAsync(await ResolveRepositoryAsync(projectId, repositoryPath));

    public Task<bool> StageFileByPathAsync(string repositoryPath, string filePath) =>
        _gitService.StageFileAsync(RequirePath(repositoryPath), filePath);

    public async Task<bool> StageFileByPathAsync(ProjectId projectId, string repositoryPath, string filePath) =>
        await _gitService.StageFileAsync(await ResolveRepositoryAsync(projectId, repositoryPath), filePath);

    public Task<int> StageAllByPathAsync(string repositoryPath) =>
        _gitService.StageAllAsync(RequirePath(repositoryPath));

    public async Task<int> StageAllByPathAsync(ProjectId projectId, string repositoryPath) =>
        await _gitService.StageAllAsync(await ResolveRepositoryAsync(projectId, repositoryPath));

    public Task<bool> UnstageFileByPathAsync(string repositoryPath, string filePath) =>
        _gitService.UnstageFileAsync(RequirePath(repositoryPath), filePath);

    public async Task<bool> UnstageFileByPathAsync(ProjectId projectId, string repositoryPath, string filePath) =>
        await _gitService.UnstageFileAsync(await ResolveRepositoryAsync(projectId, repositoryPath), filePath);

    public Task<int> UnstageAllByPathAsync(string repositoryPath) =>
        _gitService.UnstageAllAsync(RequirePath(repositoryPath));

    public async Task<int> UnstageAllByPathAsync(ProjectId projectId, string repositoryPath) =>
        await _gitService.UnstageAllAsync(await ResolveRepositoryAsync(projectId, repositoryPath));

    public Task<GitCommitResponseDto> CommitByPathAsync(string repositoryPath, GitCommitRequestDto request) =>
        CommitCoreAsync(RequirePath(repositoryPath), request);

    public async Task<GitCommitResponseDto> CommitByPathAsync(ProjectId projectId, string repositoryPath, GitCommitRequestDto request) =>
        await CommitCoreAsync(await ResolveRepositoryAsync(projectId, repositoryPath), request);

    public async Task<GitRemoteSyncResponseDto> PushByPathAsync(ProjectId projectId, string repositoryPath) =>
        await _gitService.PushAsync(await ResolveRepositoryAsync(projectId, repositoryPath));

    public async Task<GitRemoteSyncResponseDto> PullByPathAsync(ProjectId projectId, string repositoryPath) =>
        await _gitService.PullAsync(await ResolveRepositoryAsync(projectId, repositoryPath));

    public async Task<GitRebaseResponseDto> RebaseByPathAsync(ProjectId projectId, string repositoryPath) =>
        await _gitService.RebaseAsync(await ResolveRepositoryAsync(projectId, repositoryPath));

    public Task<GitBatchRemoteSyncResponseDto> PushBatchAsync(ProjectId projectId, IEnumerable<string> repositoryPaths) =>
        RemoteSyncBatchAsync("push", projectId, repositoryPaths, _gitService.PushAsync);

    public Task<GitBatchRemoteSyncResponseDto> PullBatchAsync(ProjectId projectId, IEnumerable<string> repositoryPaths) =>
        RemoteSyncBatchAsync("pull", projectId, repositoryPaths, _gitService.PullAsync);

    /// <summary>
    /// Repositories run one after another; a path outside the project is reported as failed and
    /// the rest still run.
    /// </summary>
    public async Task<GitBatchRebaseResponseDto> RebaseBatchAsync(ProjectId projectId, IEnumerable<string> repositoryPaths)
    {
        var response = new GitBatchRebaseResponseDto();
        foreach (var repositoryPath in DistinctPaths(repositoryPaths))
        {
            var item = new GitBatchRebaseItemResultDto { RepositoryPath = repositoryPath };
            try
            {
                var result = await _gitService.RebaseAsync(await ResolveRepositoryAsync(projectId, repositoryPath));
                item.Success = result.Success;
                item.Operation = result.Operation;
                item.Message = result.Message;
                item.Code = result.Code;
                item.Details = result.Details;
                item.CurrentBranch = result.CurrentBranch;
                item.TargetBranch = result.TargetBranch;
                item.RemoteBranchAvailable = result.RemoteBranchAvailable;
                item.WorkingTreeClean = result.WorkingTreeClean;
                item.RebaseAborted = result.RebaseAborted;
                item.Status = result.Success ? "executed" : "failed";
            }
            catch (BusinessException ex)
            {
                item.Message = ex.Message;
                item.Code = ex.Code;
            }

            response.Results.Add(item);
        }

        Count(response.Results, out var success, out var failed, out var skipped);
        response.TotalCount = response.Results.Count;
        response.SuccessCount = success;
        response.FailedCount = failed;
        response.SkippedCount = skipped;
        return response;
    }

    private async Task<GitBatchRemoteSyncResponseDto> RemoteSyncBatchAsync(
        string operation,
        ProjectId projectId,
        IEnumerable<string> repositoryPaths,
        Func<string, Task<GitRemoteSyncResponseDto>> run)
    {
        var response = new GitBatchRemoteSyncResponseDto { Operation = operation };
        foreach (var repositoryPath in DistinctPaths(repositoryPaths))
        {
            var item = new GitBatchRemoteSyncItemResultDto { RepositoryPath = repositoryPath, Operation = operation };
            try
            {
                var result = await run(await ResolveRepositoryAsync(projectId, repositoryPath));
                item.Success = result.Success;
                item.Message = result.Message;
                item.Code = result.Code;
                item.Details = result.Details;
                item.Status = result.Success ? "executed" : "failed";
            }
            catch (BusinessException ex)
            {
                item.Message = ex.Message;
                item.Code = ex.Code;
            }

            response.Results.Add(item);
        }

        Count(response.Results, out var success, out var failed, out var skipped);
        response.TotalCount = response.Results.Count;
        response.SuccessCount = success;
        response.FailedCount = failed;
        response.SkippedCount = skipped;
        return response;
    }

    private async Task<GitCommitResponseDto> CommitCoreAsync(string repositoryPath, GitCommitRequestDto request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var result = await _gitService.CommitAsync(repositoryPath, request.Message, request.SkipCI);
        return new GitCommitResponseDto
        {
            Success = result.Success,
            CommitHash = result.CommitSha,
            ActualMessage = result.ActualMessage,
            CoAuthorAdded = result.CoAuthorAdded,
            ErrorMessage = result.ErrorMessage
        };
    }

    /// <summary>
    /// A file with no diff that is not on disk either (a wrong path) gives null.
    /// </summary>
    private async Task<GitDiffDto?> DiffCoreAsync(string repositoryPath, string filePath, bool staged)
    {
        var diff = await _gitService.GetFileDiffAsync(repositoryPath, filePath, staged);
        if (diff is null || (diff.Length == 0 && !File.Exists(Path.Combine(repositoryPath, filePath))))
        {
            return null;
        }

        return new GitDiffDto { FilePath = filePath, Diff = diff };
    }

    /// <summary>
    /// Resolves a repository of the project: blank or "." is the project root, a relative path is
    /// joined to the root, and the result must stay inside the root.
    /// </summary>
    private async Task<string> ResolveRepositoryAsync(ProjectId projectId, string? repositoryPath)
    {
        var project = await _projectRepository.FindAsync(projectId)
            ?? throw new BusinessException(ProjectNotFoundCode, $"Project '{projectId.Value}' was not found.");
        var root = Path.GetFullPath(project.Path);
        var trimmed = repositoryPath?.Trim();
        if (string.IsNullOrEmpty(trimmed) || trimmed == ".")
        {
            return root;
        }

        var fullPath = Path.GetFullPath(Path.IsPathRooted(trimmed) ? trimmed : Path.Combine(root, trimmed));
        var relative = Path.GetRelativePath(root, fullPath);
        if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relative))
        {
            throw new BusinessException(RepositoryOutsideProjectCode, $"Repository '{repositoryPath}' is not inside the project.");
        }

        return fullPath;
    }

    private static string RequirePath(string repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            throw new BusinessException("INVALID_REPOSITORY_PATH", "A repository path is required.");
        }

        return repositoryPath.Trim();
    }

    private static List<string> DistinctPaths(IEnumerable<string>? repositoryPaths) =>
        (repositoryPaths ?? [])
            .Select(path => string.IsNullOrWhiteSpace(path) ? "." : path.Trim())
            .Distinct(StringComparer.Ordinal)
            .ToList();

    private static void Count(IEnumerable<GitBatchResultItemDto> results, out int success, out int failed, out int skipped)
    {
        var items = results.ToList();
        success = items.Count(item => item.Status == "executed");
        skipped = items.Count(item => item.Status == "skipped");
        failed = items.Count - success - skipped;
    }
}
