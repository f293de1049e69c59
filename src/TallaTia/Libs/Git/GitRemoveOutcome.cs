namespace TallaTia.Libs.Git;

/// <summary>
/// Describes the result of removing Git metadata from a repository.
/// </summary>
/// <param name="RepositoryPath">The normalized repository path.</param>
public sealed record GitRemoveOutcome(string RepositoryPath);
