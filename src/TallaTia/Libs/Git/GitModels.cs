using TallaTia.Libs.Git.Internal;

namespace TallaTia.Libs.Git;

/// <summary>
/// Selects the git configuration layer that is resolved.
/// </summary>
public enum GitConfigScope
{
    /// <summary>
    /// Uses the repository configuration when executed inside a repository.
    /// </summary>
    None = 0,

    /// <summary>
    /// Uses the local repository configuration.
    /// </summary>
    Local = 1,

    /// <summary>
    /// Uses the user-level git configuration.
    /// </summary>
    Global = 2
}

/// <summary>
/// Describes the functional change represented by a status path.
/// </summary>
public enum GitChangeKind
{
    /// <summary>
    /// None is the default value for a path with no recorded change.
    /// </summary>
    None = 0,
    Added,
    Modified,
    Deleted,
    Renamed,
    Copied,
    TypeChanged,
    Unmerged,
    Untracked
}

/// <summary>
/// Identifies why a git operation failed.
/// </summary>
public enum GitFailureCode
{
    /// <summary>
    /// InvalidRepository is zero, so an unset failure code reads as an invalid repository.
    /// </summary>
    InvalidRepository = 0,
    GitUnavailable,
    InvalidArgument,
    PathOutsideRepository,
    NoUpstream,
    AuthenticationFailed,
    NonFastForward,
    RemoteRejected,
    FastForwardRequired,
    WorkingTreeDirty,
    NothingStaged,
    IdentityNotConfigured,
    RebaseConflictAborted,
    RebaseFailed,
    CloneConflict,
    CloneFailed,
    CommandFailed,
    Timeout,
    UnsupportedProtocol,
    UnpushedCommits,
    RemoveFailed
}
