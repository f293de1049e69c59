/*
 * Carries a project's git state to clients as a three-level tree: the snapshot lists repositories,
 * and each repository may carry a status. Only MessagePack attributes are present, so these types
 * rely on the string keys alone for their wire shape. Members marked both required and [Required]
 * must be set in every object initializer and are also checked by data-annotation validation.
 * StatusSource, ServedStaleSnapshot and RefreshedAtUtc appear at more than one level, so a
 * repository or its status can report a different source, staleness or time than the snapshot.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Git state of a project as pushed to clients: one entry per repository, with the refresh times
/// and the failure of the last refresh.
/// </summary>
[MessagePackObject]
public class ProjectGitSnapshotSignalRDto
{
    [Required]
    [Key("projectId")]
    public required string ProjectId { get; set; }
    [Required]
    [Key("projectPath")]
    public required string ProjectPath { get; set; }
    [Key("isMonoSpecs")]
    public bool IsMonoSpecs { get; set; }
    [Key("lastAttemptedRefreshAtUtc")]
    public DateTime? LastAttemptedRefreshAtUtc { get; set; }
    [Key("lastSuccessfulRefreshAtUtc")]
    public DateTime? LastSuccessfulRefreshAtUtc { get; set; }
    [Key("failureMessage")]
    public string? FailureMessage { get; set; }
    [Key("servedStaleSnapshot")]
    public bool ServedStaleSnapshot { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    [Key("repositories")]
    public List<ProjectGitRepositorySignalRDto> Repositories { get; set; } = new();
}

[MessagePackObject]
public class ProjectGitRepositorySignalRDto
{
    [Required]
    [Key("repositoryPath")]
    public required string RepositoryPath { get; set; }
    [Required]
    [Key("fullPath")]
    public required string FullPath { get; set; }
    [Key("repository")]
    public RepositoryInfoDto? Repository { get; set; }
    /// <summary>
    /// Null when the repository has no status yet.
    /// </summary>
    [Key("status")]
    public ProjectGitStatusSignalRDto? Status { get; set; }
    /// <summary>
    /// Not nullable, so when it is never set it holds DateTime.MinValue instead of null.
    /// </summary>
    [Key("refreshedAtUtc")]
    public DateTime RefreshedAtUtc { get; set; }
    [Key("statusSource")]
    public string StatusSource { get; set; } = string.Empty;
}

[MessagePackObject]
public class ProjectGitStatusSignalRDto
{
    [Key("branch")]
    public string Branch { get; set; } = string.Empty;
    [Key("remoteUrl")]
    public string? RemoteUrl { get; set; }
    [Key("remoteHost")]
    public string? RemoteHost { get; set; }
    /// <summary>
    /// Nullable, so null stays distinct from false.
    /// </summary>
    [Key("isGitHubRemote")]
    public bool? IsGitHubRemote { get; set; }
    [Key("statusSource")]
    public string StatusSource { get; set; } = string.Empty;
    [Key("servedStaleSnapshot")]
    public bool ServedStaleSnapshot { get; set; }
    [Key("refreshedAtUtc")]
    public DateTime RefreshedAtUtc { get; set; }
}
