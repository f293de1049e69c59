/*
 * Result records for git commit, sync, rebase and clone, plus option records for clone and remove.
 */
namespace TallaTia.Libs.Git;

public sealed record GitCommitOutcome(string CommitSha, string Message);

public sealed record GitSyncOutcome(string? Branch, string Upstream);

public sealed record GitRebaseOutcome
{
    /// <summary>
    /// Success comes from Failure alone, so setting a failure is the only thing that marks the
    /// rebase as unsuccessful.
    /// </summary>
    public bool Success => Failure is null;

    public required string CurrentBranch { get; init; }

    public string? TargetBranch { get; init; }

    public bool RemoteBranchAvailable { get; init; }

    public bool WorkingTreeClean { get; init; }

    public bool RebaseAborted { get; init; }

    public GitFailure? Failure { get; init; }
}

public sealed record GitCloneOutcome(string RepositoryPath, bool ReusedExistingRepository);

public sealed record GitCloneOptions(
    IReadOnlyCollection<string>? AllowedProtocols = null);

public sealed record GitRemoveOptions(bool Force = false);
