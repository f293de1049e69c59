/*
 * Declares the asynchronous git operations of the library: finding repositories, reading
 * configuration, branch and status data, staging and diffing paths, committing, pushing, pulling
 * and rebasing, cloning and removing repositories, and managing linked worktrees. Every method
 * accepts an optional cancellation token. Results come wrapped in GitResult or GitResult<T>,
 * except IsRepositoryAsync, which gives a plain bool, and RebaseAsync, which gives a
 * GitRebaseOutcome.
 */
using TallaTia.Libs.Git.Internal;

namespace TallaTia.Libs.Git;

/// <summary>
/// Defines local-first git operations.
/// </summary>
public interface IGitClient
{
    /// <summary>
    /// Only a yes or no; with no GitResult around it, there is nowhere to carry a failure reason.
    /// </summary>
    Task<bool> IsRepositoryAsync(
        string path,
        CancellationToken cancellationToken = default);

    Task<GitResult<string>> FindRepositoryRootAsync(
        string path,
        CancellationToken cancellationToken = default);

    Task<GitResult<string>> GetRemoteUrlAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    Task<GitResult<GitIdentity>> GetIdentityAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The scope picks which GitConfigScope layer is read, so the same key can give different
    /// values for different scopes.
    /// </summary>
    Task<GitResult<string>> GetConfigValueAsync(
        string repositoryPath,
        string key,
        GitConfigScope scope,
        CancellationToken cancellationToken = default);

    Task<GitResult<GitTrackingInfo>> GetTrackingInfoAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    Task<GitResult<string>> GetCurrentBranchAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// For both branch queries the bool inside the GitResult is the answer, while the GitResult
    /// itself can still report a failure.
    /// </summary>
    Task<GitResult<bool>> BranchExistsAsync(
        string repositoryPath,
        string branchName,
        CancellationToken cancellationToken = default);

    Task<GitResult<bool>> IsBranchNameValidAsync(
        string repositoryPath,
        string branchName,
        CancellationToken cancellationToken = default);

    Task<GitResult<GitDirtyProbe>> ProbeDirtyAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    Task<GitResult<GitStatus>> GetStatusAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Staging and unstaging a single path return only success or failure, with no value.
    /// </summary>
    Task<GitResult> StageAsync(
        string repositoryPath,
        string path,
        CancellationToken cancellationToken = default);

    Task<GitResult> UnstageAsync(
        string repositoryPath,
        string path,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The unified diff of one path: the working tree against the index, or with staged the index
    /// against HEAD. No change gives an empty text.
    /// </summary>
    Task<GitResult<string>> GetDiffAsync(
        string repositoryPath,
        string path,
        bool staged,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The all-paths variants carry an int in their result, where the single-path variants carry
    /// none.
    /// </summary>
    Task<GitResult<int>> StageAllAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    Task<GitResult<int>> UnstageAllAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    Task<GitResult<GitCommitOutcome>> CommitAsync(
        string repositoryPath,
        string message,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Push and pull share the GitSyncOutcome result type.
    /// </summary>
    Task<GitResult<GitSyncOutcome>> PushAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    Task<GitResult<GitSyncOutcome>> PullAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike its neighbours, this result is not wrapped in GitResult; callers read how the rebase
    /// went from GitRebaseOutcome itself.
    /// </summary>
    Task<GitRebaseOutcome> RebaseAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default);

    Task<GitResult<GitCloneOutcome>> EnsureCloneAsync(
        string remoteUrl,
        string targetPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This overload adds GitCloneOptions; the overload above takes no options.
    /// </summary>
    Task<GitResult<GitCloneOutcome>> EnsureCloneAsync(
        string remoteUrl,
        string targetPath,
        GitCloneOptions options,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Options may be left out, in which case null is passed.
    /// </summary>
    Task<GitResult<GitRemoveOutcome>> RemoveRepositoryAsync(
        string repositoryPath,
        GitRemoveOptions? options = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks out the branch in a new linked worktree at the given path; a branch that does not
    /// exist yet is created from the base (or HEAD when no base is given).
    /// </summary>
    Task<GitResult> AddWorktreeAsync(
        string repositoryPath,
        string worktreePath,
        string branchName,
        string? baseBranch = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes a linked worktree of the repository; its branch is kept.
    /// </summary>
    Task<GitResult> RemoveWorktreeAsync(
        string repositoryPath,
        string worktreePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Options may be left out; the result holds the found repositories as a list of strings.
    /// </summary>
    Task<GitResult<IReadOnlyList<string>>> ScanForRepositoriesAsync(
        string rootPath,
        GitScanOptions? options = null,
        CancellationToken cancellationToken = default);
}
