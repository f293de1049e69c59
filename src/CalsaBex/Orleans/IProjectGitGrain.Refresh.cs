/*
 * Orleans contract for Git state queries and refreshes on a string-keyed grain, where the two read
 * methods may interleave with a running refresh, warm refresh or invalidate, while those three
 * stay serialized against each other.
 */
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

[Alias("CalsaBex.Orleans.IProjectGitGrain")]
public interface IProjectGitGrain : IGrainWithStringKey
{
    [Alias("GetSnapshotAsync")]
    [AlwaysInterleave]
    Task<ProjectGitQueryResult> GetSnapshotAsync(bool forceRefresh = false);

    [Alias("GetRepositoryAsync")]
    [AlwaysInterleave]
    Task<ProjectGitQueryResult> GetRepositoryAsync(string repositoryPath, bool forceRefresh = false);

    /// <summary>
    /// Only RefreshAsync returns a query result, while WarmRefreshAsync and InvalidateAsync take
    /// the same arguments but return a bare Task.
    /// </summary>
    [Alias("RefreshAsync")]
    Task<ProjectGitQueryResult> RefreshAsync(string repositoryPath = null, bool allRepositories = false, string reason = null);

    [Alias("WarmRefreshAsync")]
    Task WarmRefreshAsync(string repositoryPath = null, bool allRepositories = false, string reason = null);

    [Alias("InvalidateAsync")]
    Task InvalidateAsync(string repositoryPath = null, bool allRepositories = false, string reason = null);
}
