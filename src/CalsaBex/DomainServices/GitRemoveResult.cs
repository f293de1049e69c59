using TallaTia.Libs.Git;

namespace CalsaBex.DomainServices;

/// <summary>
/// Outcome of removing a repository checkout; a refused or failed removal carries its reason
/// instead of throwing.
/// </summary>
public sealed class GitRemoveResult
{
    public bool Success { get; init; }
    public string RepositoryPath { get; init; } = string.Empty;
    /// <summary>
    /// Null when the removal succeeded.
    /// </summary>
    public GitFailureCode? FailureCode { get; init; }
    public string? ErrorMessage { get; init; }
}
