/*
 * Exposes git actions for projects and for plain paths, and hands each one to the domain git
 * service. Project calls first resolve the project root and a repository key relative to it. Calls
 * that change a repository go through RunAndInvalidateAsync: it runs the action on the full path,
 * invalidates the project git grain's entry for the key, and records the remote after a successful
 * push or pull. Status reads for a project go through the grain cache, while path-only calls go
 * straight to the git service. Batch push, pull and rebase run each distinct path in turn and
 * tally the outcomes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Git operations for projects. A project operation runs on the project folder; a path operation
/// with a project runs on a repository inside that folder (a relative path is taken from the
/// project root, "." or blank is the root itself); a path operation without a project runs on
/// the path as given. The work is done by the domain git service; a project's status is read
/// through the project git grain's cached snapshot, and each project operation that changes a
/// repository invalidates that repository's entry there.
/// </summary>
public class GitAppService : ApplicationService, IGitAppService
{
    /// <summary>
    /// Error code on the BusinessException thrown when the project id matches no stored project.
    /// </summary>
    private const string ProjectNotFoundCode = "PROJECT_NOT_FOUND";
    /// <summary>
    /// Error code for a repository path that resolves outside the project root; the batch methods
    /// catch it for each item.
    /// </summary>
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

    /// <summary>
    /// Status of the project root, which the project git grain keys as "."; forceRefresh asks the
    /// grain to reread instead of serving its snapshot.
    /// </summary>
    public Task<GitStatusDto> GetStatusAsync(ProjectId projectId, bool forceRefresh = false) =>
        GetProjectScopedStatusAsync(projectId, null, forceRefresh);

    /// <summary>
    /// Reads the branch straight from the git service on the project root's full path, so unlike
    /// status it does not use the grain cache.
    /// </summary>
    public async Task<string> GetBranchAsync(ProjectId projectId) =>
        await _gitService.GetCurrentBranchAsync(await ResolveRepositoryAsync(projectId, null));

    /// <summary>
    /// Entries from the recently changed repository grain are ordered newest first by
    /// LastChangedAtUtc; the project id and repository path recorded on an entry are not copied to
    /// the response.
    /// </summary>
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

    /// <summary>
    /// The reason string goes to the grain invalidation and into its warning log if invalidation
    /// fails; staging one file and staging all share the reason "git_stage".
    /// </summary>
    public Task<bool> StageFileAsync(ProjectId projectId, string filePath) =>
        RunAndInvalidateAsync(projectId, null, "git_stage", path => _gitService.StageFileAsync(path, filePath));

    public Task<bool> UnstageFileAsync(ProjectId projectId, string filePath) =>
        RunAndInvalidateAsync(projectId, null, "git_unstage", path => _gitService.UnstageFileAsync(path, filePath));

    public Task<int> StageAllAsync(ProjectId projectId) =>
        RunAndInvalidateAsync(projectId, null, "git_stage", _gitService.StageAllAsync);

    public Task<int> UnstageAllAsync(ProjectId projectId) =>
        RunAndInvalidateAsync(projectId, null, "git_unstage", _gitService.UnstageAllAsync);

    /// <summary>
    /// Diff of a file in the project root; a null result follows the rules of DiffCoreAsync.
    /// </summary>
    public async Task<GitDiffDto?> GetDiffAsync(ProjectId projectId, string filePath, bool staged) =>
        await DiffCoreAsync(await ResolveRepositoryAsync(projectId, null), filePath, staged);

    public async Task<GitDiffDto?> GetDiffByPathAsync(ProjectId projectId, string repositoryPath, string filePath, bool staged) =>
        await DiffCoreAsync(await ResolveRepositoryAsync(projectId, repositoryPath), filePath, staged);

    public Task<GitCommitResponseDto> CommitAsync(ProjectId projectId, GitCommitRequestDto request) =>
        RunAndInvalidateAsync(projectId, null, "git_commit", path => CommitCoreAsync(path, request));

    /// <summary>
    /// Push, pull and rebase on the project root; a successful push or pull also records the remote
    /// as recently changed.
    /// </summary>
    public Task<GitRemoteSyncResponseDto> PushAsync(ProjectId projectId) =>
        RunAndInvalidateAsync(projectId, null, "git_push", _gitService.PushAsync);

    public Task<GitRemoteSyncResponseDto> PullAsync(ProjectId projectId) =>
        RunAndInvalidateAsync(projectId, null, "git_pull", _gitService.PullAsync);

    public Task<GitRebaseResponseDto> RebaseAsync(ProjectId projectId) =>
        RunAndInvalidateAsync(projectId, null, "git_rebase", _gitService.RebaseAsync);

    /// <summary>
    /// Without a project the path is only checked for content and trimmed, then used as given, with
    /// no containment check, no grain cache and no invalidation.
    /// </summary>
    public Task<GitStatusDto> GetStatusByPathAsync(string repositoryPath) =>
        _gitService.GetRepositoryStatusAsync(RequirePath(repositoryPath));

    public Task<GitStatusDto> GetStatusByPathAsync(ProjectId projectId, string repositoryPath, bool forceRefresh = false) =>
        GetProjectScopedStatusAsync(projectId, repositoryPath, forceRefresh);

    public Task<bool> StageFileByPathAsync(string repositoryPath, string filePath) =>
        _gitService.StageFileAsync(RequirePath(repositoryPath), filePath);

    /// <summary>
    /// With a project the repository path is resolved against the project root, and the matching
    /// grain entry is invalidated once the stage call returns.
    /// </summary>
    public Task<bool> StageFileByPathAsync(ProjectId projectId, string repositoryPath, string filePath) =>
        RunAndInvalidateAsync(projectId, repositoryPath, "git_stage", path => _gitService.StageFileAsync(path, filePath));

    public Task<int> StageAllByPathAsync(string repositoryPath) =>
        _gitService.StageAllAsync(RequirePath(repositoryPath));

    public Task<int> StageAllByPathAsync(ProjectId projectId, string repositoryPath) =>
        RunAndInvalidateAsync(projectId, repositoryPath, "git_stage", _gitService.StageAllAsync);

    public Task<bool> UnstageFileByPathAsync(string repositoryPath, string filePath) =>
        _gitService.UnstageFileAsync(RequirePath(repositoryPath), filePath);

    public Task<bool> UnstageFileByPathAsync(ProjectId projectId, string repositoryPath, string filePath) =>
        RunAndInvalidateAsync(projectId, repositoryPath, "git_unstage", path => _gitService.UnstageFileAsync(path, filePath));

    public Task<int> UnstageAllByPathAsync(string repositoryPath) =>
        _gitService.UnstageAllAsync(RequirePath(repositoryPath));

    public Task<int> UnstageAllByPathAsync(ProjectId projectId, string repositoryPath) =>
        RunAndInvalidateAsync(projectId, repositoryPath, "git_unstage", _gitService.UnstageAllAsync);

    public Task<GitCommitResponseDto> CommitByPathAsync(string repositoryPath, GitCommitRequestDto request) =>
        CommitCoreAsync(RequirePath(repositoryPath), request);

    public Task<GitCommitResponseDto> CommitByPathAsync(ProjectId projectId, string repositoryPath, GitCommitRequestDto request) =>
        RunAndInvalidateAsync(projectId, repositoryPath, "git_commit", path => CommitCoreAsync(path, request));

    public Task<GitRemoteSyncResponseDto> PushByPathAsync(ProjectId projectId, string repositoryPath) =>
        RunAndInvalidateAsync(projectId, repositoryPath, "git_push", _gitService.PushAsync);

    public Task<GitRemoteSyncResponseDto> PullByPathAsync(ProjectId projectId, string repositoryPath) =>
        RunAndInvalidateAsync(projectId, repositoryPath, "git_pull", _gitService.PullAsync);

    public Task<GitRebaseResponseDto> RebaseByPathAsync(ProjectId projectId, string repositoryPath) =>
        RunAndInvalidateAsync(projectId, repositoryPath, "git_rebase", _gitService.RebaseAsync);

    /// <summary>
    /// The operation name labels the batch and each of its items, and with the "git_" prefix it
    /// becomes the invalidation reason, such as "git_push".
    /// </summary>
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
        // Items start with only the repository path; the other fields are copied from the rebase
        // result only when the call returns.
        var response = new GitBatchRebaseResponseDto();
        // DistinctPaths maps blank entries to "." and drops exact duplicates, so [" a", "a", "", "
        // "] runs "a" once and the root once.
        foreach (var repositoryPath in DistinctPaths(repositoryPaths))
        {
            var item = new GitBatchRebaseItemResultDto { RepositoryPath = repositoryPath };
            try
            {
                // Each item goes through the full resolve, run and invalidate flow, so a path
                // outside the project throws here as a BusinessException.
                var result = await RunAndInvalidateAsync(projectId, repositoryPath, "git_rebase", _gitService.RebaseAsync);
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
                // Only BusinessException is caught for each item and Status is left as created; an
                // exception of any other type propagates and ends the whole batch.
                item.Message = ex.Message;
                item.Code = ex.Code;
            }

            response.Results.Add(item);
        }

        // The totals are derived after the loop from the item statuses, not counted inside it.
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
        // Same flow for each item as RebaseBatchAsync, but only the sync fields are copied from
        // each result.
        var response = new GitBatchRemoteSyncResponseDto { Operation = operation };
        foreach (var repositoryPath in DistinctPaths(repositoryPaths))
        {
            var item = new GitBatchRemoteSyncItemResultDto { RepositoryPath = repositoryPath, Operation = operation };
            try
            {
                // Each path is resolved and invalidated on its own, so a failure on one repository
                // leaves the results already collected in place.
                var result = await RunAndInvalidateAsync(projectId, repositoryPath, "git_" + operation, run);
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
        // A null request throws ArgumentNullException before the git service is called.
        ArgumentNullException.ThrowIfNull(request);
        var result = await _gitService.CommitAsync(repositoryPath, request.Message, request.SkipCI);
        // Maps the domain result onto the response, exposing the commit's CommitSha as CommitHash.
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
        // A null diff always gives null; an empty diff gives null only when the file is also
        // missing, so an unchanged file that exists yields a DTO with an empty Diff. Path.Combine
        // returns filePath itself when it is rooted.
        if (diff is null || (diff.Length == 0 && !File.Exists(Path.Combine(repositoryPath, filePath))))
        {
            return null;
        }

        return new GitDiffDto { FilePath = filePath, Diff = diff };
    }

    /// <summary>
    /// Reads the repository's entry of the project git grain (forceRefresh rereads it). A refresh
    /// that failed with no earlier snapshot, or a repository that is not in the snapshot, gives
    /// null as an unreadable repository does.
    /// </summary>
    private async Task<GitStatusDto?> GetProjectScopedStatusAsync(ProjectId projectId, string? repositoryPath, bool forceRefresh)
    {
        // Only the key is needed, because the grain stores repositories by their path relative to
        // the project root.
        var (_, key) = await ResolveRepositoryKeyAsync(projectId, repositoryPath);
        var result = await _grainFactory.GetProjectGitGrain(projectId).GetRepositoryAsync(key, forceRefresh);
        // A result with no repository entry maps to null.
        if (result.Repository is not { } repository)
        {
            return null;
        }

        // An entry that exists but has no status throws GitStatusNotLoadedException instead of
        // returning null.
        var status = repository.Status
            ?? throw new GitStatusNotLoadedException($"The git status of repository '{key}' has not been loaded yet.");
        // StatusSource becomes "cache" on a cache hit and otherwise keeps the entry's own source;
        // ServedStaleSnapshot is true when the status says so or when the outcome is
        // PreservedStaleSnapshot.
        return new GitStatusDto
        {
            Branch = status.Branch,
            RemoteUrl = status.RemoteUrl,
            RemoteHost = status.RemoteHost,
            IsGitHubRemote = status.IsGitHubRemote,
            HasUncommittedChanges = status.HasUncommittedChanges,
            StatusSource = result.Outcome == ProjectGitCacheOutcome.CacheHit ? "cache" : repository.StatusSource,
            ServedStaleSnapshot = status.ServedStaleSnapshot || result.Outcome == ProjectGitCacheOutcome.PreservedStaleSnapshot,
            RefreshedAtUtc = repository.RefreshedAtUtc,
        };
    }

    private async Task<T> RunAndInvalidateAsync<T>(ProjectId projectId, string? repositoryPath, string reason, Func<string, Task<T>> run)
    {
        // Resolution comes first, so a missing project or a path outside it throws before anything
        // runs or is invalidated.
        var (root, key) = await ResolveRepositoryKeyAsync(projectId, repositoryPath);
        // GetFullPath(key, root) joins the relative key back onto the root: key "." gives the root
        // itself, and key "sub/repo" gives root/sub/repo.
        var result = await run(Path.GetFullPath(key, root));
        // Invalidation follows any run that returns, including one whose result reports failure; a
        // run that throws skips both invalidation and recording.
        await InvalidateProjectGitCacheAsync(projectId, key, reason);
        // Only successful results typed as GitRemoteSyncResponseDto are recorded; the bool and int
        // results of stage and unstage never match.
        if (result is GitRemoteSyncResponseDto { Success: true })
        {
            await RecordRecentChangedRemoteAsync(projectId, key, Path.GetFullPath(key, root));
        }

        return result;
    }

    /// <summary>
    /// A push or pull that went through changed the repository's remote, so its remote goes on the
    /// recently changed list; as with the invalidation, a failed record is only logged.
    /// </summary>
    private async Task RecordRecentChangedRemoteAsync(ProjectId projectId, string repositoryPath, string fullPath)
    {
        // The remote URL lookup sits inside the try, so a failure to read it is logged in the same
        // way as a failed record.
        try
        {
            // The entry stores the key relative to the project root, not the full path used to
            // read the remote.
            await _grainFactory.GetRecentChangedRepoGrain().RecordAsync(new RecentChangedRepoEntry
            {
                RemoteUrl = await _gitService.GetRemoteUrlAsync(fullPath),
                ProjectId = projectId.Value,
                RepositoryPath = repositoryPath
            });
        }
        catch (Exception exception)
        {
            Logger.LogWarning(
                exception,
                "Recording the recently changed remote failed. ProjectId={ProjectId} RepositoryPath={RepositoryPath}",
                projectId,
                repositoryPath);
        }
    }

    /// <summary>
    /// The git operation has already run, so a failed invalidation is only logged; the entry is
    /// then reread when the snapshot's freshness window ends.
    /// </summary>
    private async Task InvalidateProjectGitCacheAsync(ProjectId projectId, string repositoryPath, string reason)
    {
        try
        {
            await _grainFactory.GetProjectGitGrain(projectId).InvalidateAsync(repositoryPath, reason: reason);
        }
        catch (Exception exception)
        {
            Logger.LogWarning(
                exception,
                "Project git cache invalidation failed. ProjectId={ProjectId} RepositoryPath={RepositoryPath} Reason={Reason}",
                projectId,
                repositoryPath,
                reason);
        }
    }

    private async Task<string> ResolveRepositoryAsync(ProjectId projectId, string? repositoryPath)
    {
        // Full path of the resolved repository, for the reads that call the git service directly.
        var (root, key) = await ResolveRepositoryKeyAsync(projectId, repositoryPath);
        return Path.GetFullPath(key, root);
    }

    /// <summary>
    /// Resolves a repository of the project to the project root and the repository's path relative
    /// to it, as the project git grain keys its repositories: blank or "." is the root itself ("."),
    /// a relative path is joined to the root, and the result must stay inside the root.
    /// </summary>
    private async Task<(string Root, string Key)> ResolveRepositoryKeyAsync(ProjectId projectId, string? repositoryPath)
    {
        // A missing project throws PROJECT_NOT_FOUND before any path handling.
        var project = await _projectRepository.FindAsync(projectId)
            ?? throw new BusinessException(ProjectNotFoundCode, $"Project '{projectId.Value}' was not found.");
        // The stored project path is normalized so that GetRelativePath compares two full paths.
        var root = Path.GetFullPath(project.Path);
        var trimmed = repositoryPath?.Trim();
        // Blank, whitespace-only and "." input all select the root, under the key "." that the
        // grain uses for it.
        if (string.IsNullOrEmpty(trimmed) || trimmed == ".")
        {
            return (root, ".");
        }

        // A rooted input is taken as is and a relative one is joined to the root; GetFullPath then
        // collapses ".." segments, so "sub/.." becomes the root and its relative path is ".".
        var fullPath = Path.GetFullPath(Path.IsPathRooted(trimmed) ? trimmed : Path.Combine(root, trimmed));
        var relative = Path.GetRelativePath(root, fullPath);
        // A path is outside when its relative form is "..", starts with ".." plus a separator, or
        // is itself rooted because there is no common root, such as another drive. With root /p,
        // "../x" gives "../x" and throws, while a folder named "..x" passes.
        if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relative))
        {
            throw new BusinessException(RepositoryOutsideProjectCode, $"Repository '{repositoryPath}' is not inside the project.");
        }

        return (root, relative);
    }

    /// <summary>
    /// Path-only operations need a path that is not blank; it is trimmed and otherwise passed on
    /// unchanged.
    /// </summary>
    private static string RequirePath(string repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            throw new BusinessException("INVALID_REPOSITORY_PATH", "A repository path is required.");
        }

        return repositoryPath.Trim();
    }

    /// <summary>
    /// A null sequence counts as empty; duplicates are compared ordinally after trimming, so paths
    /// that differ only in case stay separate.
    /// </summary>
    private static List<string> DistinctPaths(IEnumerable<string>? repositoryPaths) =>
        (repositoryPaths ?? [])
            .Select(path => string.IsNullOrWhiteSpace(path) ? "." : path.Trim())
            .Distinct(StringComparer.Ordinal)
            .ToList();

    private static void Count(IEnumerable<GitBatchResultItemDto> results, out int success, out int failed, out int skipped)
    {
        // The results are materialized once, so every count below reads the same items.
        var items = results.ToList();
        success = items.Count(item => item.Status == "executed");
        skipped = items.Count(item => item.Status == "skipped");
        // Failed is the remainder, so any status other than "executed" or "skipped", including an
        // unset one, counts as failed.
        failed = items.Count - success - skipped;
    }
}
