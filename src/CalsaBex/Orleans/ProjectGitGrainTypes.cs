using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Represents a cacheable single-repository project Git result entry available to Orleans and outer cluster callers.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.ProjectGitRepositorySnapshot")]
public sealed class ProjectGitRepositorySnapshot
{
    /// <summary>
    /// Gets or sets the requested repository path (the key used for lookup).
    /// </summary>
    [Id(0)]
    public string RepositoryPath { get; set; } = ".";

    /// <summary>
    /// Gets or sets the resolved full repository path.
    /// </summary>
    [Id(1)]
    public string FullPath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the repository metadata portion of the snapshot.
    /// </summary>
    [Id(2)]
    public RepositoryInfoDto Repository { get; set; } = new();

    /// <summary>
    /// Gets or sets the cached Git status portion of the snapshot.
    /// </summary>
    [Id(3)]
    public GitStatusDto Status { get; set; } = default!;

    /// <summary>
    /// Gets or sets the per-refresh UTC timestamp for this repository status.
    /// </summary>
    [Id(4)]
    public DateTime RefreshedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the last status source recorded for this repository.
    /// Values: <c>cache</c>, <c>refresh</c>, <c>forced-refresh</c>.
    /// </summary>
    [Id(7)]
    public string StatusSource { get; set; } = "cache";
}

/// <summary>
/// Represents the project-level cached Git snapshot returned by the grain and cluster-facing Git query entrypoints.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.ProjectGitSnapshot")]
public sealed class ProjectGitSnapshot
{
    /// <summary>
    /// Gets or sets the grain primary key.
    /// </summary>
    [Id(0)]
    public Guid ProjectId { get; set; }

    /// <summary>
    /// Gets or sets the project path associated with the cached Git snapshot.
    /// </summary>
    [Id(1)]
    public string ProjectPath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the project matched the mono-specs shape during the last resolution.
    /// </summary>
    [Id(2)]
    public bool IsMonoSpecs { get; set; }

    /// <summary>
    /// Gets or sets the repository-level cached snapshots.
    /// </summary>
    [Id(3)]
    public List<ProjectGitRepositorySnapshot> Repositories { get; set; } = new();

    /// <summary>
    /// Gets or sets the UTC timestamp for the last refresh attempt.
    /// </summary>
    [Id(4)]
    public DateTime? LastAttemptedRefreshAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the UTC timestamp for the last successful refresh.
    /// </summary>
    [Id(5)]
    public DateTime? LastSuccessfulRefreshAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the latest refresh failure message, if any.
    /// </summary>
    [Id(6)]
    public string? FailureMessage { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the returned entries contain stale data served after a refresh failure.
    /// </summary>
    [Id(7)]
    public bool ServedStaleSnapshot { get; set; }

    /// <summary>
    /// Gets or sets the machine-readable reason for the last refresh.
    /// Values: <c>cold-start</c>, <c>ttl-expired</c>, <c>manual</c>, <c>partial-miss</c>, <c>unknown</c>.
    /// </summary>
    [Id(8)]
    public string? LastRefreshReason { get; set; }
}

/// <summary>
/// Result of a cached Git query. Outcome says how the request was served; Snapshot, Repository and
/// FailureMessage are each optional, so callers check them against Outcome rather than assuming any
/// is set.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.ProjectGitQueryResult")]
public sealed class ProjectGitQueryResult
{
    /// <summary>
    /// Serialized by Orleans under field id 0, like every member here; keep the ids stable so peers
    /// on other builds can still read the message.
    /// </summary>
    [Id(0)]
    public ProjectGitCacheOutcome Outcome { get; set; }

    /// <summary>
    /// Project-level snapshot, null when the query produced none.
    /// </summary>
    [Id(1)]
    public ProjectGitSnapshot? Snapshot { get; set; }

    /// <summary>
    /// Single-repository entry, left null when no repository entry applies to the request.
    /// </summary>
    [Id(2)]
    public ProjectGitRepositorySnapshot? Repository { get; set; }

    /// <summary>
    /// Failure text for this query, kept apart from the snapshot's own last refresh failure.
    /// </summary>
    [Id(3)]
    public string? FailureMessage { get; set; }

    /// <summary>
    /// Repository path as the caller asked for it, echoed back so a caller can still report the
    /// path when Repository is null.
    /// </summary>
    [Id(4)]
    public string? RequestedRepositoryPath { get; set; }
}
