/*
 * Wraps an injected Git client and turns its Success/Value/Failure results into the application's
 * result objects and log entries. Most methods return null, false, 0 or a failure object on bad
 * input or a failed call instead of throwing. Clone, remove, stage, unstage, commit, push, pull
 * and rebase run through InvalidateAfterAsync, which calls the probe's Invalidate for that path
 * once the call ends. Status and dirty-flag queries go through the probe. TryPrecheckChangedAsync
 * reads the .git directory on disk to build a cheap change signature. CommitAsync sends its
 * message through the co-author injector before the client commits.
 */
using System.IO;
using CalsaBex.DomainServices.Contracts;
using Microsoft.Extensions.Logging;
using TallaTia.Libs.Git;
using System.Security;
using CalsaBex.Models;
using System.Collections.Concurrent;

namespace CalsaBex.DomainServices;

/// <summary>
/// Implementation of IGitService providing Git operations
/// </summary>
public class GitService : IGitService
{
    /// <summary>
    /// One message text serves INVALID_REPOSITORY in both the push/pull mapping and the rebase
    /// mapping, so both paths report the same wording.
    /// </summary>
    private const string InvalidRepositoryMessage = "Git repository not found or invalid";

    private readonly ILogger<GitService> _logger;
    private readonly CoAuthorInjector _coAuthorInjector;
    /// <summary>
    /// The client every Git operation is delegated to; its results carry Success, Value and, on
    /// failure, a Failure with Code, Message and Details.
    /// </summary>
    private readonly IGitClient _git;
    /// <summary>
    /// Serves status and dirty-flag queries; InvalidateAfterAsync calls its Invalidate with the
    /// repository path after each mutating operation.
    /// </summary>
    private readonly CalsaBex.ClaudeHelper.Services.RepositoryGitProbe _gitProbe;

    /// <summary>
    /// Only gitClient is null-checked; logger and coAuthorInjector are stored as given. The probe
    /// is optional.
    /// </summary>
    public GitService(
        ILogger<GitService> logger,
        CoAuthorInjector coAuthorInjector,
        IGitClient gitClient,
        CalsaBex.ClaudeHelper.Services.RepositoryGitProbe? gitProbe = null)
    {
        _logger = logger;
        _coAuthorInjector = coAuthorInjector;
        _git = gitClient ?? throw new ArgumentNullException(nameof(gitClient));
        // Without an injected probe, one is built over the same client, so status reads and
        // mutations share a single Git backend.
        _gitProbe = gitProbe ?? new CalsaBex.ClaudeHelper.Services.RepositoryGitProbe(_git);
    }

    /// <inheritdoc />
    public async Task<string?> GetRemoteUrlAsync(string repositoryPath)
    {
        // A blank path returns null without logging, unlike most methods here, which log a warning
        // first.
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            return null;
        }

        var result = await _git.GetRemoteUrlAsync(repositoryPath);
        // Throughout this class Failure is dereferenced with ! whenever Success is false, relying
        // on the client to always fill it in that case.
        if (!result.Success)
        {
            _logger.LogWarning("Failed to read Git remote URL from {Path}: {Error}", repositoryPath, result.Failure!.Message);
            return null;
        }

        return result.Value;
    }

    /// <inheritdoc />
    public Task<GitEnsureCloneResult> EnsureClonedAsync(string remoteUrl, string targetPath)
    {
        // Passes a null protocol list; GitCloneOptions decides what null means.
        return EnsureClonedAsync(remoteUrl, targetPath, allowedProtocols: null);
    }

    /// <inheritdoc />
    public async Task<GitEnsureCloneResult> EnsureClonedAsync(
        string remoteUrl,
        string targetPath,
        IReadOnlyCollection<string>? allowedProtocols)
    {
        // Bad input is reported through the result rather than thrown; RemoteUrl is filled in only
        // once it is known to be non-blank.
        if (string.IsNullOrWhiteSpace(remoteUrl))
        {
            return new GitEnsureCloneResult
            {
                Success = false,
                ErrorMessage = "The repository remote URL is missing."
            };
        }

        if (string.IsNullOrWhiteSpace(targetPath))
        {
            return new GitEnsureCloneResult
            {
                Success = false,
                RemoteUrl = remoteUrl,
                ErrorMessage = "The repository target path is missing."
            };
        }

        // GetFullPath resolves a relative path against the process's current directory, e.g.
        // "repos/x" under /srv becomes /srv/repos/x. This one normalized path is then used for the
        // clone, for invalidation and in the failure result.
        var normalizedTargetPath = Path.GetFullPath(targetPath);
        var options = new GitCloneOptions(allowedProtocols);

        // Running the clone inside InvalidateAfterAsync means the probe is told to invalidate the
        // target path even if the clone throws.
        var result = await InvalidateAfterAsync(
            normalizedTargetPath,
            () => _git.EnsureCloneAsync(remoteUrl, normalizedTargetPath, options));

        if (result.Success)
        {
            // The repository path reported on success is taken from the client's result, not from
            // the normalized input.
            return new GitEnsureCloneResult
            {
                Success = true,
                ReusedExistingRepository = result.Value.ReusedExistingRepository,
                RemoteUrl = remoteUrl,
                RepositoryPath = result.Value.RepositoryPath
            };
        }

        var failure = result.Failure!;
        // Only CommandFailed is logged, with its Details; other failure codes return without a log
        // entry.
        if (failure.Code == GitFailureCode.CommandFailed)
        {
            _logger.LogWarning(
                "Failed to clone repository {RemoteUrl} into {Path}: {Error}",
                remoteUrl,
                normalizedTargetPath,
                failure.Details);
        }

        // For CommandFailed with non-blank Details the two are joined with a space, e.g. Message
        // "A" and Details "B" give "A B"; every other case uses Message alone.
        return new GitEnsureCloneResult
        {
            Success = false,
            ReusedExistingRepository = false,
            RemoteUrl = remoteUrl,
            RepositoryPath = normalizedTargetPath,
            ErrorMessage = failure.Code == GitFailureCode.CommandFailed && !string.IsNullOrWhiteSpace(failure.Details)
                ? $"{failure.Message} {failure.Details}"
                : failure.Message
        };
    }

    /// <inheritdoc />
    public async Task<GitRemoveResult> RemoveRepositoryAsync(string repositoryPath, bool force)
    {
        // No blank-path check here; the path goes straight to the client and to probe
        // invalidation, and force travels inside GitRemoveOptions.
        var result = await InvalidateAfterAsync(
            repositoryPath,
            () => _git.RemoveRepositoryAsync(repositoryPath, new GitRemoveOptions(force)));

        if (result.Success)
        {
            return new GitRemoveResult
            {
                Success = true,
                RepositoryPath = result.Value.RepositoryPath
            };
        }

        // The failure keeps the caller's path and exposes the client's failure code so callers can
        // branch on it.
        return new GitRemoveResult
        {
            Success = false,
            RepositoryPath = repositoryPath,
            FailureCode = result.Failure!.Code,
            ErrorMessage = result.Failure.Message
        };
    }

    /// <inheritdoc />
    public async Task CommitAllChangesAsync(string repositoryPath, string message)
    {
        // Returns nothing. Every outcome is reported only through the log, so callers cannot tell
        // a commit from a skipped or failed one.
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogError("Cannot commit changes: repository path is null or empty");
            return;
        }

        // Stage and commit are two separate invalidating calls, so a successful stage followed by
        // a failed commit still leaves the probe invalidated.
        var stageResult = await InvalidateAfterAsync(repositoryPath, () => _git.StageAllAsync(repositoryPath));
        if (!stageResult.Success)
        {
            // An invalid repository is a warning; any other staging failure logs at debug only,
            // and the commit is skipped.
            if (stageResult.Failure!.Code == GitFailureCode.InvalidRepository)
            {
                _logger.LogWarning("Cannot commit changes: repository path is not a valid Git repository: {Path}", repositoryPath);
            }
            else
            {
                _logger.LogDebug("Failed to commit changes in repository {Path}: {Error}", repositoryPath, stageResult.Failure.Message);
            }

            return;
        }

        // Commits the raw message. Unlike CommitAsync, there is no co-author injection and no
        // skip-ci marker.
        var result = await InvalidateAfterAsync(repositoryPath, () => _git.CommitAsync(repositoryPath, message));
        if (result.Success)
        {
            _logger.LogInformation("Committed changes in repository {Path}", repositoryPath);
            return;
        }

        // NothingStaged, for instance when staging found no edits, logs at debug only.
        switch (result.Failure!.Code)
        {
            case GitFailureCode.NothingStaged:
                _logger.LogDebug("No changes to commit in repository {Path}", repositoryPath);
                break;
            case GitFailureCode.IdentityNotConfigured:
                _logger.LogWarning("Failed to commit changes in repository {Path}: git identity is not configured", repositoryPath);
                break;
            default:
                _logger.LogDebug("Failed to commit changes in repository {Path}: {Error}", repositoryPath, result.Failure.Message);
                break;
        }
    }

    /// <inheritdoc />
    public Task<(bool hasChanged, GitPrecheckSignature? signature)> TryPrecheckChangedAsync(string repositoryPath,
        GitPrecheckSignature? lastSignature)
    {
        // Runs the synchronous file reads on the thread pool. The signature combines the Base64 of
        // HEAD's bytes, the index file's last-write time and the newest write time under refs.
        return Task.Run(() =>
        {
            // ResolveGitDirectory throws DirectoryNotFoundException when no .git is found; nothing
            // catches it here, so the returned task faults.
            var gitDirectory = ResolveGitDirectory(repositoryPath);
            var headPath = Path.Combine(gitDirectory, "HEAD");
            var indexPath = Path.Combine(gitDirectory, "index");
            var refsPath = Path.Combine(gitDirectory, "refs");
            // Base64 of the raw bytes lets HEAD be compared exactly as a string; a missing HEAD
            // contributes an empty string.
            var headContent = File.Exists(headPath)
                ? Convert.ToBase64String(File.ReadAllBytes(headPath))
                : string.Empty;
            var signature = new GitPrecheckSignature(
                headContent,
                GetLastWriteTimeUtc(indexPath),
                GetLatestLastWriteTimeUtc(refsPath));

            // A null lastSignature always counts as changed. Callers are expected to pass back the
            // signature returned here on the next check.
            return (lastSignature is null || signature != lastSignature, signature);
        });
    }

    /// <inheritdoc />
    public async Task<bool> BranchExistsAsync(string repositoryPath, string branchName)
    {
        // Both blank checks return false, so false means either "branch absent" or "could not
        // check".
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot check branch existence: repository path is null or empty");
            return false;
        }

        if (string.IsNullOrWhiteSpace(branchName))
        {
            _logger.LogWarning("Cannot check branch existence: branch name is null or empty");
            return false;
        }

        var result = await _git.BranchExistsAsync(repositoryPath, branchName);
        if (!result.Success)
        {
            _logger.LogWarning("Failed to check branch existence for {BranchName} in repository {Path}: {Error}",
                branchName, repositoryPath, result.Failure!.Message);
            return false;
        }

        return result.Value;
    }

    /// <summary>
    /// A .git directory is used as is. A .git file must start with "gitdir:", and its target is
    /// resolved against the repository root. Example: root /w/a with ".git" containing "gitdir:
    /// ../main/.git/worktrees/a" gives /w/main/.git/worktrees/a.
    /// </summary>
    private static string ResolveGitDirectory(string repositoryPath)
    {
        var fullPath = Path.GetFullPath(repositoryPath);
        var directoryPath = Path.Combine(fullPath, ".git");
        if (Directory.Exists(directoryPath))
        {
            return directoryPath;
        }

        if (File.Exists(directoryPath))
        {
            // The prefix match ignores case. A .git file without the prefix falls through to the
            // throw below.
            var content = File.ReadAllText(directoryPath).Trim();
            const string gitDirPrefix = "gitdir:";
            if (content.StartsWith(gitDirPrefix, StringComparison.OrdinalIgnoreCase))
            {
                var redirect = content[gitDirPrefix.Length..].Trim();
                var resolved = Path.IsPathRooted(redirect)
                    ? redirect
                    : Path.Combine(Path.GetDirectoryName(directoryPath) ?? fullPath, redirect);
                return Path.GetFullPath(resolved);
            }
        }

        throw new DirectoryNotFoundException($"Git directory was not found for '{repositoryPath}'.");
    }

    /// <summary>
    /// A missing file yields null, which differs from any real timestamp, so a vanished index also
    /// changes the signature.
    /// </summary>
    private static DateTime? GetLastWriteTimeUtc(string path) =>
        File.Exists(path) ? File.GetLastWriteTimeUtc(path) : null;

    /// <summary>
    /// Returns null when refs is absent. The enumeration is recursive, so its cost grows with the
    /// number of loose ref files.
    /// </summary>
    private static DateTime? GetLatestLastWriteTimeUtc(string path)
    {
        if (!Directory.Exists(path))
        {
            return null;
        }

        // Appending the refs directory's own time keeps the sequence non-empty, so Max never
        // throws on a refs tree with no files.
        return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)
            .Select(File.GetLastWriteTimeUtc)
            .Append(Directory.GetLastWriteTimeUtc(path))
            .Max();
    }

    /// <inheritdoc />
    public async Task<bool> IsBranchNameValidAsync(string repositoryPath, string branchName)
    {
        // The blank checks return false, so false covers both "invalid name" and "could not
        // validate".
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot validate branch name: repository path is null or empty");
            return false;
        }

        if (string.IsNullOrWhiteSpace(branchName))
        {
            _logger.LogWarning("Cannot validate branch name: branch name is null or empty");
            return false;
        }

        var result = await _git.IsBranchNameValidAsync(repositoryPath, branchName);
        if (!result.Success)
        {
            _logger.LogWarning("Cannot validate branch name {BranchName} in repository {Path}: {Error}",
                branchName, repositoryPath, result.Failure!.Message);
            return false;
        }

        return result.Value;
    }

    /// <inheritdoc />
    public async Task<List<string>> ScanForGitReposAsync(string rootPath, int maxDepth = 3,
        bool excludeHidden = true, string[]? excludePatterns = null, int maxFoldersPerLevel = 1000)
    {
        if (string.IsNullOrWhiteSpace(rootPath))
        {
            _logger.LogWarning("Cannot scan for Git repos: root path is null or empty");
            return new List<string>();
        }

        _logger.LogDebug("Scanning for Git repositories in {RootPath} with max depth {MaxDepth}, max folders per level {MaxFoldersPerLevel}",
            rootPath, maxDepth, maxFoldersPerLevel);

        // Caller patterns come first and the built-in defaults are appended; both apply, and
        // duplicates are kept.
        var effectiveExcludePatterns = (excludePatterns ?? [])
            .Concat(ScanExcludePatterns.DefaultExclusions)
            .ToArray();

        // Depth, hidden-folder exclusion and the per-level folder cap go to the client unchanged;
        // the defaults are depth 3 and 1000 folders.
        var result = await _git.ScanForRepositoriesAsync(
            rootPath,
            new GitScanOptions(maxDepth, excludeHidden, effectiveExcludePatterns, maxFoldersPerLevel));
        if (!result.Success)
        {
            _logger.LogWarning("Failed to scan for Git repositories in {RootPath}: {Error}", rootPath, result.Failure!.Message);
            return new List<string>();
        }

        _logger.LogInformation("Found {Count} Git repositories in {RootPath}", result.Value.Count, rootPath);
        // Copies the client's collection into a new List, which the caller may modify.
        return result.Value.ToList();
    }

    /// <inheritdoc />
    public async Task<GitStatusDto?> GetRepositoryStatusAsync(string repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot get repository status: repository path is null or empty");
            return null;
        }

        var result = await _gitProbe.ProbeAsync(repositoryPath);
        if (!result.Success)
        {
            _logger.LogDebug("Repository status unavailable for {Path}: {Error}", repositoryPath, result.Failure!.Message);
            return null;
        }

        // When the dirty check itself failed, the probe is inconclusive and null is returned
        // rather than a guessed clean state.
        if (!result.Value.IsConclusive)
        {
            _logger.LogDebug(
                "Repository status unavailable for {Path} because the dirty probe failed: {Error}",
                repositoryPath,
                result.Value.Message);
            return null;
        }

        // An unknown or detached branch is reported as the literal "HEAD". RefreshedAtUtc is
        // stamped here, not when the probe ran.
        return new GitStatusDto
        {
            Branch = result.Value.Branch ?? "HEAD",
            HasUncommittedChanges = result.Value.HasChanges,
            StatusSource = "direct",
            RefreshedAtUtc = DateTime.UtcNow
        };
    }

    /// <inheritdoc />
    public async Task<GitDirtyFlag> GetRepositoryDirtyFlagAsync(string repositoryPath, bool duringRefresh = false)
    {
        // A blank path yields a clean "direct" flag with no error message, indistinguishable from
        // a real clean result.
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot probe dirty flag: repository path is null or empty");
            return new GitDirtyFlag { HasChanges = false, StatusSource = "direct" };
        }

        // duringRefresh selects ProbeAfterRefreshAsync instead of ProbeAsync; both return the same
        // result shape.
        var result = duringRefresh
            ? await _gitProbe.ProbeAfterRefreshAsync(repositoryPath)
            : await _gitProbe.ProbeAsync(repositoryPath);

        if (result.Success)
        {
            var probe = result.Value;
            // An inconclusive probe becomes "stale" with HasChanges false, keeping the branch and
            // the probe's message. Callers must read StatusSource to tell stale from clean.
            return probe.IsConclusive
                ? new GitDirtyFlag { HasChanges = probe.HasChanges, Branch = probe.Branch, StatusSource = "direct" }
                : new GitDirtyFlag
                {
                    HasChanges = false,
                    Branch = probe.Branch,
                    StatusSource = "stale",
                    ErrorMessage = probe.Message
                };
        }

        // An invalid repository is reported as clean with source "direct", with no log entry and
        // no error message.
        if (result.Failure!.Code == GitFailureCode.InvalidRepository)
        {
            return new GitDirtyFlag { HasChanges = false, StatusSource = "direct" };
        }

        _logger.LogDebug("Failed to probe dirty flag for {Path}: {Error}", repositoryPath, result.Failure!.Message);
        // Any other failure becomes "stale" with no branch and the client's message as the error.
        return new GitDirtyFlag
        {
            HasChanges = false,
            Branch = null,
            StatusSource = "stale",
            ErrorMessage = result.Failure.Message
        };
    }

    /// <inheritdoc />
    public async Task<bool> StageFileAsync(string repositoryPath, string filePath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot stage file: repository path is null or empty");
            return false;
        }

        if (string.IsNullOrWhiteSpace(filePath))
        {
            _logger.LogWarning("Cannot stage file: file path is null or empty");
            return false;
        }

        // Staging goes through InvalidateAfterAsync, so the probe is invalidated whether or not
        // the stage succeeds.
        var result = await InvalidateAfterAsync(repositoryPath, () => _git.StageAsync(repositoryPath, filePath));
        if (!result.Success)
        {
            _logger.LogWarning("Failed to stage file {FilePath} in {Path}: {Error}", filePath, repositoryPath, result.Failure!.Message);
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public async Task<string?> GetFileDiffAsync(string repositoryPath, string filePath, bool staged)
    {
        // No input checks. A null return means the diff failed, and staged is passed to the client
        // unchanged.
        var result = await _git.GetDiffAsync(repositoryPath, filePath, staged);
        if (!result.Success)
        {
            _logger.LogWarning("Failed to diff file {FilePath} in {Path}: {Error}", filePath, repositoryPath, result.Failure!.Message);
            return null;
        }

        return result.Value;
    }

    /// <inheritdoc />
    public async Task<bool> UnstageFileAsync(string repositoryPath, string filePath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot unstage file: repository path is null or empty");
            return false;
        }

        if (string.IsNullOrWhiteSpace(filePath))
        {
            _logger.LogWarning("Cannot unstage file: file path is null or empty");
            return false;
        }

        var result = await InvalidateAfterAsync(repositoryPath, () => _git.UnstageAsync(repositoryPath, filePath));
        if (!result.Success)
        {
            _logger.LogWarning("Failed to unstage file {FilePath} in {Path}: {Error}", filePath, repositoryPath, result.Failure!.Message);
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public async Task<int> StageAllAsync(string repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot stage all: repository path is null or empty");
            return 0;
        }

        var result = await InvalidateAfterAsync(repositoryPath, () => _git.StageAllAsync(repositoryPath));
        if (!result.Success)
        {
            _logger.LogWarning("Failed to stage all files in {Path}: {Error}", repositoryPath, result.Failure!.Message);
            return 0;
        }

        // The count comes from the client; 0 is returned both on failure and when the client
        // reports nothing staged.
        return result.Value;
    }

    /// <inheritdoc />
    public async Task<int> UnstageAllAsync(string repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot unstage all: repository path is null or empty");
            return 0;
        }

        var result = await InvalidateAfterAsync(repositoryPath, () => _git.UnstageAllAsync(repositoryPath));
        if (!result.Success)
        {
            _logger.LogWarning("Failed to unstage all files in {Path}: {Error}", repositoryPath, result.Failure!.Message);
            return 0;
        }

        // The same convention as StageAllAsync: 0 means failure or nothing unstaged.
        return result.Value;
    }

    /// <inheritdoc />
    public async Task<bool> CreateWorktreeAsync(string repositoryPath, string worktreePath, string branchName, string? baseBranch)
    {
        // The worktree operations have no input checks and are not wrapped in
        // InvalidateAfterAsync, so the probe is not invalidated for either path.
        var result = await _git.AddWorktreeAsync(repositoryPath, worktreePath, branchName, baseBranch);
        if (!result.Success)
        {
            _logger.LogWarning("Failed to create worktree {WorktreePath} on branch {BranchName} in {Path}: {Error}",
                worktreePath, branchName, repositoryPath, result.Failure!.Message);
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public async Task<bool> DeleteWorktreeAsync(string repositoryPath, string worktreePath)
    {
        var result = await _git.RemoveWorktreeAsync(repositoryPath, worktreePath);
        if (!result.Success)
        {
            _logger.LogWarning("Failed to remove worktree {WorktreePath} from {Path}: {Error}",
                worktreePath, repositoryPath, result.Failure!.Message);
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public async Task<string?> GetCurrentBranchAsync(string repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogWarning("Cannot get current branch: repository path is null or empty");
            return null;
        }

        var result = await _git.GetCurrentBranchAsync(repositoryPath);
        if (!result.Success)
        {
            _logger.LogWarning("Failed to get current branch in {Path}: {Error}", repositoryPath, result.Failure!.Message);
            return null;
        }

        return result.Value;
    }

    /// <inheritdoc />
    public async Task<GitRemoteSyncResponseDto> PushAsync(string repositoryPath)
    {
        // Push invalidates the probe for the path. Failures are mapped to response codes by
        // MapRemoteSyncFailure.
        var result = await InvalidateAfterAsync(repositoryPath, () => _git.PushAsync(repositoryPath));
        if (result.Success)
        {
            return new GitRemoteSyncResponseDto
            {
                Success = true,
                Operation = "push",
                Message = "Push completed successfully."
            };
        }

        return MapRemoteSyncFailure("push", result.Failure!, repositoryPath);
    }

    /// <inheritdoc />
    public async Task<GitRemoteSyncResponseDto> PullAsync(string repositoryPath)
    {
        var result = await InvalidateAfterAsync(repositoryPath, () => _git.PullAsync(repositoryPath));
        if (result.Success)
        {
            return new GitRemoteSyncResponseDto
            {
                Success = true,
                Operation = "pull",
                Message = "Pull completed successfully."
            };
        }

        return MapRemoteSyncFailure("pull", result.Failure!, repositoryPath);
    }

    /// <inheritdoc />
    public async Task<GitRebaseResponseDto> RebaseAsync(string repositoryPath)
    {
        // The rebase result carries CurrentBranch, TargetBranch and the flags even on failure; the
        // mapping below copies them.
        var result = await InvalidateAfterAsync(repositoryPath, () => _git.RebaseAsync(repositoryPath));
        if (result.Success)
        {
            // On success the remote-available and clean-tree flags are set to true here rather
            // than read from the result.
            return new GitRebaseResponseDto
            {
                Success = true,
                Operation = "rebase",
                Message = "Rebase completed successfully.",
                CurrentBranch = result.CurrentBranch,
                TargetBranch = result.TargetBranch,
                RemoteBranchAvailable = true,
                WorkingTreeClean = true,
                RebaseAborted = false
            };
        }

        // A failed result with no Failure throws InvalidOperationException instead of returning a
        // response.
        var failure = result.Failure ?? throw new InvalidOperationException("A rebase that did not succeed must report a failure.");
        // Each known code has its own response code and fixed flags. INVALID_REPOSITORY omits the
        // branches and leaves every flag false. Any other code falls to REBASE_FAILED, which
        // passes the client's own flags through.
        return failure.Code switch
        {
            GitFailureCode.InvalidRepository => CreateRebaseFailure(
                "INVALID_REPOSITORY",
                InvalidRepositoryMessage),
            GitFailureCode.WorkingTreeDirty => CreateRebaseFailure(
                "WORKING_TREE_DIRTY",
                failure.Message,
                currentBranch: result.CurrentBranch),
            GitFailureCode.NoUpstream => CreateRebaseFailure(
                "REMOTE_BRANCH_UNAVAILABLE",
                failure.Message,
                currentBranch: result.CurrentBranch,
                remoteBranchAvailable: false,
                workingTreeClean: true),
            GitFailureCode.RebaseConflictAborted => CreateRebaseFailure(
                "REBASE_CONFLICT_ABORTED",
                failure.Message,
                failure.Details,
                result.CurrentBranch,
                result.TargetBranch,
                remoteBranchAvailable: true,
                workingTreeClean: true,
                rebaseAborted: true),
            _ => CreateRebaseFailure(
                "REBASE_FAILED",
                failure.Message,
                failure.Details,
                result.CurrentBranch,
                result.TargetBranch,
                result.RemoteBranchAvailable,
                result.WorkingTreeClean)
        };
    }

    /// <inheritdoc />
    public async Task<GitCommitResult> CommitAsync(string repositoryPath, string message, bool skipCI = false)
    {
        // Validation failures set only ErrorMessage and leave Success at the GitCommitResult
        // default.
        var result = new GitCommitResult();

        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            _logger.LogError("Cannot commit: repository path is null or empty");
            result.ErrorMessage = "Repository path is null or empty";
            return result;
        }

        if (string.IsNullOrWhiteSpace(message))
        {
            _logger.LogError("Cannot commit: message is null or empty");
            result.ErrorMessage = "Commit message is null or empty";
            return result;
        }

        // The injector returns the message to commit and whether a co-author was added; that flag
        // is copied into the result on success.
        var (commitMessage, coAuthorAdded) = await _coAuthorInjector.InjectAsync(message, repositoryPath);

        // Adds the marker once. "Fix bug" with skipCI becomes "Fix bug\n\n[skip ci]", while a
        // message already containing "[Skip CI]" in any case is left unchanged.
        if (skipCI && !commitMessage.Contains("[skip ci]", StringComparison.OrdinalIgnoreCase))
        {
            commitMessage += "\n\n[skip ci]";
        }

        var gitResult = await InvalidateAfterAsync(
            repositoryPath,
            () => _git.CommitAsync(repositoryPath, commitMessage));
        if (!gitResult.Success)
        {
            result.Success = false;
            // Three expected codes get fixed user-facing messages; any other code uses the
            // client's Message.
            result.ErrorMessage = gitResult.Failure!.Code switch
            {
                GitFailureCode.InvalidRepository => "Not a valid Git repository",
                GitFailureCode.NothingStaged => "No staged changes to commit",
                GitFailureCode.IdentityNotConfigured => "Git identity is not configured",
                _ => gitResult.Failure.Message
            };

            // The three expected codes are not logged; only unexpected failures warn, preferring
            // Details over Message.
            if (gitResult.Failure.Code != GitFailureCode.InvalidRepository &&
                gitResult.Failure.Code != GitFailureCode.NothingStaged &&
                gitResult.Failure.Code != GitFailureCode.IdentityNotConfigured)
            {
                _logger.LogWarning("Failed to commit in {Path}: {Error}", repositoryPath, gitResult.Failure.Details ?? gitResult.Failure.Message);
            }

            return result;
        }

        result.Success = true;
        result.CommitSha = gitResult.Value.CommitSha;
        // ActualMessage records the final text after injection and the skip-ci marker, which can
        // differ from the message passed in.
        result.ActualMessage = commitMessage;
        result.CoAuthorAdded = coAuthorAdded;
        _logger.LogInformation("Committed changes in {Path}: {Sha} (Co-Authored-By: {Added})",
            repositoryPath, result.CommitSha[..Math.Min(7, result.CommitSha.Length)], coAuthorAdded);

        return result;
    }

    /// <inheritdoc />
    public Task<CoAuthorInjector.CoAuthorResolution> ResolveCoAuthorPreferenceAsync(
        string repositoryPath,
        CoAuthorInjector.CoAuthorPreference? preference = null,
        CancellationToken cancellationToken = default)
    {
        // A plain pass-through to the injector, including the cancellation token.
        return _coAuthorInjector.ResolvePreferenceAsync(repositoryPath, preference, cancellationToken);
    }

    /// <summary>
    /// Find the nearest parent directory containing a .git folder
    /// </summary>
    public async Task<string?> FindRepositoryRootAsync(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            _logger.LogWarning("FindRepositoryRootAsync called with null or empty path");
            return null;
        }

        // Every client failure is treated as "no repository": it is logged at debug and returns
        // null.
        var result = await _git.FindRepositoryRootAsync(filePath);
        if (!result.Success)
        {
            _logger.LogDebug("No .git directory found for path: {Path}", filePath);
            return null;
        }

        return result.Value;
    }

    /// <summary>
    /// The try/finally makes the probe's Invalidate run after the mutation completes, fails or
    /// throws. Exceptions still reach the caller, and the mutation's result is returned unchanged.
    /// </summary>
    private async Task<T> InvalidateAfterAsync<T>(string repositoryPath, Func<Task<T>> mutation)
    {
        try
        {
            return await mutation();
        }
        finally
        {
            _gitProbe.Invalidate(repositoryPath);
        }
    }

    /// <summary>
    /// Maps client failure codes to stable response codes. Only INVALID_REPOSITORY (warning) and
    /// the catch-all (error) write to the log.
    /// </summary>
    private GitRemoteSyncResponseDto MapRemoteSyncFailure(string operation, GitFailure failure, string repositoryPath)
    {
        switch (failure.Code)
        {
            case GitFailureCode.InvalidRepository:
                _logger.LogWarning("Cannot {Operation}: path is not a valid Git repository: {Path}", operation, repositoryPath);
                return CreateRemoteSyncFailure(operation, "INVALID_REPOSITORY", InvalidRepositoryMessage);
            case GitFailureCode.NoUpstream:
                // Passes Details through so the caller can show the client's explanation; a blank
                // one is dropped later.
                return CreateRemoteSyncFailure(operation, "NO_UPSTREAM", "Current branch has no upstream tracking branch.", failure.Details);
            case GitFailureCode.FastForwardRequired:
                return CreateRemoteSyncFailure(
                    operation,
                    "FAST_FORWARD_REQUIRED",
                    "Pull requires a merge or rebase because fast-forward only pull could not be completed.",
                    failure.Details);
            // Rejection and authentication failures map to one REMOTE_REJECTED code.
            // Only Details tells them apart.
            case GitFailureCode.RemoteRejected:
            // The fixed message is chosen by the operation name; any other name, including "pull",
            // gets the pull wording.
            case GitFailureCode.AuthenticationFailed:
                return CreateRemoteSyncFailure(
                    operation,
                    "REMOTE_REJECTED",
                    operation == "push" ? "Remote rejected the push request." : "Remote rejected the pull request.",
                    failure.Details);
            default:
                _logger.LogError("Failed to execute git {Operation} in {Path}: {Error}", operation, repositoryPath, failure.Message);
                // Details falls back to Message, so the response carries a detail text unless both
                // are blank.
                return CreateRemoteSyncFailure(operation, "COMMAND_FAILED", $"Git {operation} failed.", failure.Details ?? failure.Message);
        }
    }

    /// <summary>
    /// Blank details become null, so a response carries either meaningful details or none.
    /// </summary>
    private static GitRemoteSyncResponseDto CreateRemoteSyncFailure(
        string operation,
        string code,
        string message,
        string? details = null)
    {
        return new GitRemoteSyncResponseDto
        {
            Success = false,
            Operation = operation,
            Code = code,
            Message = message,
            Details = string.IsNullOrWhiteSpace(details) ? null : details
        };
    }

    /// <summary>
    /// Every optional argument defaults to null or false, so callers set only the branches and
    /// flags they know.
    /// </summary>
    private static GitRebaseResponseDto CreateRebaseFailure(
        string code,
        string message,
        string? details = null,
        string? currentBranch = null,
        string? targetBranch = null,
        bool remoteBranchAvailable = false,
        bool workingTreeClean = false,
        bool rebaseAborted = false)
    {
        return new GitRebaseResponseDto
        {
            Success = false,
            Operation = "rebase",
            Code = code,
            Message = message,
            Details = string.IsNullOrWhiteSpace(details) ? null : details,
            CurrentBranch = currentBranch,
            TargetBranch = targetBranch,
            RemoteBranchAvailable = remoteBranchAvailable,
            WorkingTreeClean = workingTreeClean,
            RebaseAborted = rebaseAborted
        };
    }
}
