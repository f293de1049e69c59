using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Models;

/// <summary>
/// Git state of a project as pushed to clients: one entry per repository, with the refresh times
/// and the failure of the last refresh.
/// </summary>
public class ProjectGitSnapshotSignalRDto
{
    [Required]
    public required string ProjectId { get; set; }
    [Required]
    public required string ProjectPath { get; set; }
    public bool IsMonoSpecs { get; set; }
    public DateTime? LastAttemptedRefreshAtUtc { get; set; }
    public DateTime? LastSuccessfulRefreshAtUtc { get; set; }
    public string? FailureMessage { get; set; }
    public bool ServedStaleSnapshot { get; set; }
    public List<ProjectGitRepositorySignalRDto> Repositories { get; set; } = new();
}

public class ProjectGitRepositorySignalRDto
{
    [Required]
    public required string RepositoryPath { get; set; }
    [Required]
    public required string FullPath { get; set; }
    public RepositoryInfoDto? Repository { get; set; }
    /// <summary>
    /// Null when the repository has no status yet.
    /// </summary>
    public ProjectGitStatusSignalRDto? Status { get; set; }
    public DateTime RefreshedAtUtc { get; set; }
    public string StatusSource { get; set; } = string.Empty;
}

public class ProjectGitStatusSignalRDto
{
    public string Branch { get; set; } = string.Empty;
    public string? RemoteUrl { get; set; }
    public string? RemoteHost { get; set; }
    public bool? IsGitHubRemote { get; set; }
    public string StatusSource { get; set; } = string.Empty;
    public bool ServedStaleSnapshot { get; set; }
    public DateTime RefreshedAtUtc { get; set; }
}
