/*
 * Result of making sure a clone exists, with a flag for whether an existing repository was reused
 * instead of cloned.
 */
namespace CalsaBex.DomainServices;

public sealed class GitEnsureCloneResult
{
    public bool Success { get; init; }
    public bool ReusedExistingRepository { get; init; }
    public string RepositoryPath { get; init; } = string.Empty;
    public string RemoteUrl { get; init; } = string.Empty;
    public string ErrorMessage { get; init; }
}
