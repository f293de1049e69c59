using TallaTia.Libs.Git;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.Services.Sanitization;
using CalsaBex.ClaudeHelper.Services.Validation;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.Services;

/// <summary>
/// Main repository scanner that discovers Git repositories in a directory tree
/// </summary>
public class RepositoryScanner
{
    /// <summary>
    /// Tracking fields as copied onto the DTO; SyncState is null when tracking could not be
    /// determined and "no_upstream" when the branch has no upstream.
    /// </summary>
    private sealed record RepositoryTrackingInfo(
        bool HasTrackingBranch,
        string? TrackingBranch,
        int AheadCount,
        int BehindCount,
        string? SyncState);

    private const string SyncStateSynced = "synced";
    private const string SyncStateAhead = "ahead";
    private const string SyncStateBehind = "behind";
    private const string SyncStateDiverged = "diverged";
    private const string SyncStateNoUpstream = "no_upstream";
    private const string DetachedHeadName = "HEAD";
    private readonly NameValidator _nameValidator;
    private readonly NameSanitizer _nameSanitizer;
    private readonly ILogger<RepositoryScanner>? _logger;
    private readonly IGitClient _git;
    private readonly RepositoryGitProbe _gitProbe;

    /// <summary>
    /// Constructor for the repository scanner
    /// </summary>
    /// <param name="logger">Optional logger instance for diagnostic messages</param>
    public RepositoryScanner(
        ILogger<RepositoryScanner>? logger = null,
        IGitClient? gitClient = null,
        RepositoryGitProbe? gitProbe = null)
    {
        _nameValidator = new NameValidator();
        _nameSanitizer = new NameSanitizer();
        _logger = logger;
        _git = gitClient ?? new GitClient(new GitClientOptions());
        _gitProbe = gitProbe ?? new RepositoryGitProbe(_git, null);
    }

    private static bool HasGitMetadata(string repositoryPath)
    {
        var gitPath = Path.Combine(repositoryPath, ".git");
        // A worktree or submodule keeps ".git" as a file pointing elsewhere, so both a directory
        // and a file count as Git metadata.
        return Directory.Exists(gitPath) || File.Exists(gitPath);
    }

    private async Task<RepositoryTrackingInfo> GetRepositoryTrackingInfoAsync(string repositoryPath, string? branch)
    {
        // No branch name (detached HEAD or a failed probe) means there is no branch to track, so
        // the sync state stays null rather than "no_upstream".
        if (string.IsNullOrWhiteSpace(branch))
        {
            return new RepositoryTrackingInfo(false, null, 0, 0, null);
        }

        var upstreamResult = await _git.GetTrackingInfoAsync(
            repositoryPath);
        // A failed tracking read is logged and reported as unknown (null state), not as
        // "no_upstream", so callers can tell the two apart.
        if (!upstreamResult.Success)
        {
            _logger?.LogWarning(
                "Failed to read tracking information for {RepoPath}: {Error}",
                repositoryPath,
                upstreamResult.Failure!.Message);
            return new RepositoryTrackingInfo(false, null, 0, 0, null);
        }

        // A successful call with no value means the branch exists but has no upstream configured.
        if (upstreamResult.Value is null)
        {
            return new RepositoryTrackingInfo(
                false,
                null,
                0,
                0,
                SyncStateNoUpstream);
        }

        var tracking = upstreamResult.Value;
        return new RepositoryTrackingInfo(
            true,
            tracking.Upstream,
            tracking.Ahead,
            tracking.Behind,
            ResolveSyncState(tracking.Ahead, tracking.Behind));
    }

    /// <summary>
    /// Example: ahead 2 and behind 3 gives "diverged"; ahead 2 and behind 0 gives "ahead"; 0 and 0
    /// gives "synced". Diverged must be checked first or it would be reported as ahead.
    /// </summary>
    private static string ResolveSyncState(int aheadCount, int behindCount)
    {
        if (aheadCount > 0 && behindCount > 0)
        {
            return SyncStateDiverged;
        }

        if (aheadCount > 0)
        {
            return SyncStateAhead;
        }

        if (behindCount > 0)
        {
            return SyncStateBehind;
        }

        return SyncStateSynced;
    }

    /// <summary>
    /// Resolve tracking information from a conclusive dirty probe, avoiding
    /// the separate git tracking call when the status output already
    /// includes upstream ahead/behind counts.
    /// </summary>
    private static RepositoryTrackingInfo ResolveTrackingInfo(
        GitDirtyProbe probe,
        string? branch)
    {
        // Same rules as GetRepositoryTrackingInfoAsync, but read from the probe so no second git
        // call is made.
        if (string.IsNullOrWhiteSpace(branch))
        {
            return new RepositoryTrackingInfo(false, null, 0, 0, null);
        }

        if (probe.Tracking is null)
        {
            return new RepositoryTrackingInfo(
                false,
                null,
                0,
                0,
                SyncStateNoUpstream);
        }

        var tracking = probe.Tracking;
        return new RepositoryTrackingInfo(
            true,
            tracking.Upstream,
            tracking.Ahead,
            tracking.Behind,
            ResolveSyncState(tracking.Ahead, tracking.Behind));
    }

    private async Task PopulateGitMetadataAsync(RepositoryInfoDto repoInfo, string repositoryPath)
    {
        // Single probe call via shared RepositoryGitProbe.
        var probeResult = await _gitProbe.ProbeForRefreshAsync(repositoryPath);
        // A failed probe leaves every field at its fallback: no branch, no changes, and tracking
        // from the separate call.
        var probe = probeResult.Success ? probeResult.Value : null;

        var rawBranch = probe?.Branch;
        // Git reports a detached HEAD as the literal "HEAD"; it is mapped to null so it is never
        // shown or tracked as a branch name.
        repoInfo.Branch = rawBranch is not null && rawBranch != DetachedHeadName
            ? rawBranch
            : null;

        // Trust the probe only when it is conclusive.
        var conclusive = probe is not null && probe.IsConclusive ? probe : null;

        // An inconclusive probe reports no changes rather than guessing, so this flag can be false
        // for a repository that is in fact dirty.
        repoInfo.HasUncommittedChanges = conclusive is not null
            ? conclusive.HasChanges
            : false;

        // When conclusive, reuse the tracking info already embedded in the
        // status output; otherwise fall back to a separate tracking call.
        var trackingInfo = conclusive is not null
            ? ResolveTrackingInfo(conclusive, repoInfo.Branch)
            : await GetRepositoryTrackingInfoAsync(repositoryPath, repoInfo.Branch);

        // Branch must be assigned before this point because tracking resolution reads
        // repoInfo.Branch.
        repoInfo.HasTrackingBranch = trackingInfo.HasTrackingBranch;
        repoInfo.TrackingBranch = trackingInfo.TrackingBranch;
        repoInfo.AheadCount = trackingInfo.AheadCount;
        repoInfo.BehindCount = trackingInfo.BehindCount;
        repoInfo.SyncState = trackingInfo.SyncState;
        // Keep the legacy field populated so older UI builds that have not yet
        // adopted backlog-aware action gating still render the same column.
        repoInfo.UnpushedCommitCount = trackingInfo.AheadCount;

        // A failed remote lookup leaves Url null; a repository without a remote is not treated as
        // an error.
        var remoteUrlResult = await _git.GetRemoteUrlAsync(repositoryPath);
        repoInfo.Url = remoteUrlResult.Success ? remoteUrlResult.Value : null;
    }

    /// <summary>
    /// Get detailed information about a repository directory (legacy method)
    /// </summary>
    /// <param name="repositoryPath">Path to the repository directory</param>
    /// <returns>Repository info object, or null if the directory does not exist</returns>
    public async Task<RepositoryInfoDto?> GetRepositoryInfoAsync(string repositoryPath)
    {
        // Check if path exists
        if (!Directory.Exists(repositoryPath))
        {
            return null;
        }

        // Only used for name checks here; the DTO gets the fixed "main-repo" identity regardless
        // of the folder name.
        var repoName = Path.GetFileName(repositoryPath);

        // Validate and sanitize repository name
        var validationResult = _nameValidator.ValidateRepositoryName(repoName);
        var sanitizationResult = _nameSanitizer.SanitizeRepositoryName(repoName);

        var repoInfo = new RepositoryInfoDto
        {
            Name = "main-repo",
            DisplayName = "Main Repository",
            Path = repositoryPath,
            Type = "main",
            IsOptional = false,
            IsValidGitRepo = HasGitMetadata(repositoryPath),
            IsSanitized = sanitizationResult.WasSanitized,
            SanitizationReason = sanitizationResult.Reason,
            HasNameWarning = validationResult.HasWarnings,
            NameWarnings = validationResult.Warnings
        };

        // Unlike ValidateRepositoryInfoAsync, exceptions from the git calls are not caught here
        // and reach the caller.
        if (repoInfo.IsValidGitRepo)
        {
            await PopulateGitMetadataAsync(repoInfo, repositoryPath);
        }

        return repoInfo;
    }

    /// <summary>
    /// Get repository information with validation as SubRepository format (new method)
    /// </summary>
    /// <param name="repositoryPath">Path to the repository directory</param>
    /// <returns>Repository information, or null if the directory does not exist</returns>
    public async Task<RepositoryInfoDto?> ValidateRepositoryInfoAsync(string repositoryPath)
    {
        // Check if path exists
        if (!Directory.Exists(repositoryPath))
        {
            return null;
        }

        // A path ending in a separator yields an empty name, which validation reports as an error
        // and sanitization replaces with a generated name.
        var dirname = Path.GetFileName(repositoryPath);

        // Check if it's a git repository
        var isGitRepo = HasGitMetadata(repositoryPath);

        // Validate and sanitize repository name
        var validationResult = _nameValidator.ValidateRepositoryName(dirname);
        var sanitizationResult = _nameSanitizer.SanitizeRepositoryName(dirname);

        var repoInfo = new RepositoryInfoDto
        {
            Name = dirname,
            DisplayName = sanitizationResult.SanitizedName,
            Path = repositoryPath,
            RelativePath = repositoryPath,
            IsValidGitRepo = isGitRepo,
            IsSanitized = sanitizationResult.WasSanitized,
            SanitizationReason = sanitizationResult.Reason,
            HasNameWarning = validationResult.HasWarnings,
            NameWarnings = validationResult.Warnings
        };

        // Try to get git info if this is a valid git repository
        if (isGitRepo)
        {
            // A git failure is logged and the partly populated DTO is still returned, so one
            // broken repository does not abort the caller.
            try
            {
                await PopulateGitMetadataAsync(repoInfo, repositoryPath);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Failed to populate git metadata for repository: {RepoPath}", repositoryPath);
            }
        }

        return repoInfo;
    }
}
