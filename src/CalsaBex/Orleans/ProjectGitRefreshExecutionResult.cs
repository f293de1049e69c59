/*
 * Reports how one Git refresh attempt ended by pairing a cache outcome with an optional snapshot
 * and failure message. The factory methods fix which of these are set for each outcome.
 */
using CalsaBex.Models;

namespace CalsaBex.Orleans;

internal sealed record ProjectGitRefreshExecutionResult(
    ProjectGitCacheOutcome Outcome,
    ProjectGitSnapshot? Snapshot,
    string? FailureMessage)
{
    internal static ProjectGitRefreshExecutionResult CacheHit(ProjectGitSnapshot snapshot)
        => new(ProjectGitCacheOutcome.CacheHit, snapshot, null);

    internal static ProjectGitRefreshExecutionResult Refreshed(ProjectGitSnapshot snapshot)
        => new(ProjectGitCacheOutcome.Refreshed, snapshot, null);

    /// <summary>
    /// The refresh failed, but an earlier snapshot is still returned together with the failure
    /// message.
    /// </summary>
    internal static ProjectGitRefreshExecutionResult PreservedStale(
        ProjectGitSnapshot snapshot,
        string failureMessage)
        => new(ProjectGitCacheOutcome.PreservedStaleSnapshot, snapshot, failureMessage);

    /// <summary>
    /// The only factory that leaves Snapshot null.
    /// </summary>
    internal static ProjectGitRefreshExecutionResult Failed(string failureMessage)
        => new(ProjectGitCacheOutcome.RefreshFailed, null, failureMessage);
}
