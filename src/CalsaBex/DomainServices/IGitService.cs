using static CalsaBex.DomainServices.CoAuthorInjector;
using CalsaBex.DomainServices.Contracts;

namespace CalsaBex.DomainServices;

/// <summary>
/// Interface for Git operations service
/// </summary>
public interface IGitService
{
    /// <summary>
    /// Returns the URL configured for the repository's remote; callers get a string, never null,
    /// from this contract.
    /// </summary>
    Task<string> GetRemoteUrlAsync(string repositoryPath);
    /// <summary>
    /// Clones the remote into the target path only when it is not already there, so repeated calls
    /// are expected.
    /// </summary>
    Task<GitEnsureCloneResult> EnsureClonedAsync(string remoteUrl, string targetPath);
    /// <summary>
    /// Same as the two-argument form, but the remote URL must use one of the listed protocols.
    /// </summary>
    Task<GitEnsureCloneResult> EnsureClonedAsync(
        string remoteUrl,
        string targetPath,
        IReadOnlyCollection<string> allowedProtocols);
    /// <summary>
    /// When force is false, removal may be refused and the reason comes back in the result instead
    /// of an exception.
    /// </summary>
    Task<GitRemoveResult> RemoveRepositoryAsync(string repositoryPath, bool force);
    Task CommitAllChangesAsync(string repositoryPath, string message);

    /// <summary>
    /// Checks whether any tracked files have been modified since the last commit.
    /// </summary>
    /// <param name="repositoryPath">Repository root path</param>
    /// <param name="lastSignature">Previously returned signature tuple, or null on first call</param>
    /// <returns>Tuple: (hasChanged, currentSignature)</returns>
    Task<(bool hasChanged, GitPrecheckSignature signature)> TryPrecheckChangedAsync(
        string repositoryPath, GitPrecheckSignature? lastSignature);

    /// <summary>
    /// Lets callers check for a branch before creating or switching to it, so a duplicate name can
    /// be rejected up front.
    /// </summary>
    Task<bool> BranchExistsAsync(string repositoryPath, string branchName);

    Task<bool> IsBranchNameValidAsync(string repositoryPath, string branchName);
    /// <summary>
    /// The scan stops after maxDepth folder levels below the root and reads at most
    /// maxFoldersPerLevel folders per level, which bounds the cost on large trees.
    /// </summary>
    Task<List<string>> ScanForGitReposAsync(string rootPath, int maxDepth = 3, bool excludeHidden = true,
        string[]? excludePatterns = null, int maxFoldersPerLevel = 1000);

    Task<GitStatusDto> GetRepositoryStatusAsync(string repositoryPath);

    /// <summary>
    /// Returns the unified Git dirty state for a repository.
    /// Dirty is true when any tracked, staged, or untracked non-ignored change exists.
    /// </summary>
    Task<GitDirtyFlag> GetRepositoryDirtyFlagAsync(string repositoryPath, bool duringRefresh = false);
    /// <summary>
    /// Returns false rather than throwing when the file could not be staged.
    /// </summary>
    Task<bool> StageFileAsync(string repositoryPath, string filePath);
    Task<bool> UnstageFileAsync(string repositoryPath, string filePath);
    /// <summary>
    /// The unified diff of one file (staged: index against HEAD); null when git could not give it.
    /// </summary>
    Task<string?> GetFileDiffAsync(string repositoryPath, string filePath, bool staged);
    /// <summary>
    /// Returns how many files changed state, so zero means there was nothing to stage.
    /// </summary>
    Task<int> StageAllAsync(string repositoryPath);
    Task<int> UnstageAllAsync(string repositoryPath);

    /// <summary>
    /// Returns false rather than throwing when the worktree could not be created.
    /// </summary>
    Task<bool> CreateWorktreeAsync(string repositoryPath, string worktreePath, string branchName, string? baseBranch);
    /// <summary>
    /// Removes the worktree and keeps its branch; returns false when git refused or failed.
    /// </summary>
    Task<bool> DeleteWorktreeAsync(string repositoryPath, string worktreePath);
    Task<string> GetCurrentBranchAsync(string repositoryPath);

    /// <summary>
    /// Creates a commit with the specified message.
    /// </summary>
    /// <param name="repositoryPath">Repository root path</param>
    /// <param name="message">Commit message</param>
    /// <param name="skipCI">If true, appends [skip ci] to the commit message</param>
    Task<GitCommitResult> CommitAsync(string repositoryPath, string message, bool skipCI = false);

    /// <summary>
    /// Pushes local commits to the remote tracking branch.
    /// </summary>
    Task<GitRemoteSyncResponseDto> PushAsync(string repositoryPath);

    /// <summary>
    /// Pulls remote changes into the current branch.
    /// </summary>
    Task<GitRemoteSyncResponseDto> PullAsync(string repositoryPath);

    /// <summary>
    /// Rebases the current branch onto its upstream tracking branch.
    /// </summary>
    Task<GitRebaseResponseDto> RebaseAsync(string repositoryPath);

    /// <summary>
    /// Returns null when the file is not inside any repository.
    /// </summary>
    Task<string?> FindRepositoryRootAsync(string filePath);

    /// <summary>
    /// Resolves the co-author preference for a commit operation.
    /// </summary>
    /// <param name="repositoryPath">Repository root path</param>
    /// <param name="preference">Explicit co-author preference from the request, or null.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task<CoAuthorResolution> ResolveCoAuthorPreferenceAsync(
        string repositoryPath,
        CoAuthorPreference? preference = null,
        CancellationToken cancellationToken = default);
}
