namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// GitHub issue metadata tracked for an agent session.
/// </summary>
public class GitHubIssueMetadata
{
    /// <summary>GitHub repository owner.</summary>
    public required string Owner { get; set; }

    /// <summary>GitHub repository name.</summary>
    public required string Repo { get; set; }

    /// <summary>GitHub issue number (0 until created).</summary>
    public int IssueNumber { get; set; }

    /// <summary>GitHub issue URL.</summary>
    public required string IssueUrl { get; set; }

    /// <summary>Timestamp of last GitHub sync event.</summary>
    public DateTime SyncedAt { get; set; }

    /// <summary>Last sync status: "success" or "failed".</summary>
    public string LastSyncStatus { get; set; } = "success";

    /// <summary>Last sync error message if LastSyncStatus is "failed".</summary>
    public string? LastError { get; set; }
}

/// <summary>
/// Workspace/session metadata shared across calsabex, UI, and agents.
/// </summary>
public class SessionMetadata
{
    /// <summary>GitHub issue reference (if tracked).</summary>
    public GitHubIssueMetadata? GitHubIssue { get; set; }
}
