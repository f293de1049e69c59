/*
 * Data contracts for Git operations on repositories: commit requests and results, single and batch
 * rebase responses, and remote-sync responses. A batch request carries an optional project id and
 * a list of repository paths. Each batch item result derives from GitBatchResultItemDto, so it
 * carries the repository path and a status string alongside its per-operation fields. The types
 * hold no logic: counts, statuses and success flags are whatever the producer sets.
 */
namespace CalsaBex.DomainServices.Contracts;

public class GitBatchOperationRequestDto
{
    public Guid? ProjectId { get; set; }
    
    public List<string> RepositoryPaths { get; set; } = new();
}

/// <summary>
/// Base type for batch item results. Status defaults to "failed", so an item whose status is never
/// assigned reports as failed.
/// </summary>
public class GitBatchResultItemDto
{
    public string RepositoryPath { get; set; } = string.Empty;
    
    /// <summary>
    /// ready | executed | skipped | failed
    /// </summary>
    public string Status { get; set; } = "failed";
}

public class GitCommitRequestDto
{
    public string Message { get; set; } = string.Empty;
    public bool SkipCI { get; set; }
}

public class GitCommitResponseDto
{
    public bool Success { get; set; }
    public string? CommitHash { get; set; }
    public string? ActualMessage { get; set; }
    public bool CoAuthorAdded { get; set; }
    public string? ErrorMessage { get; set; }
}

/// <summary>
/// Holds the same outcome as GitCommitResponseDto, but names the hash CommitSha where the response
/// DTO names it CommitHash, so mapping between the two must copy that field by name.
/// </summary>
public class GitCommitResult
{
    public bool Success { get; set; }
    public string? CommitSha { get; set; }
    public string? ActualMessage { get; set; }
    public bool CoAuthorAdded { get; set; }
    public string? ErrorMessage { get; set; }
}

public class GitRebaseRequestDto
{
    public string? CurrentBranch { get; set; }
    public string? ExpectedTargetBranch { get; set; }
}

public class GitRebaseResponseDto
{
    public bool Success { get; set; }
    public string Operation { get; set; } = "rebase";
    public string Message { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string? Details { get; set; }
    public string? CurrentBranch { get; set; }
    public string? TargetBranch { get; set; }
    public bool RemoteBranchAvailable { get; set; }
    public bool WorkingTreeClean { get; set; }
    public bool RebaseAborted { get; set; }
}

/// <summary>
/// Repeats every field of GitRebaseResponseDto instead of containing one. A field added to the
/// single-repository response must also be added here to appear in batch results.
/// </summary>
public class GitBatchRebaseItemResultDto : GitBatchResultItemDto
{
    public bool Success { get; set; }
    public string Operation { get; set; } = "rebase";
    public string Message { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string? Details { get; set; }
    public string? CurrentBranch { get; set; }
    public string? TargetBranch { get; set; }
    public bool RemoteBranchAvailable { get; set; }
    public bool WorkingTreeClean { get; set; }
    public bool RebaseAborted { get; set; }
}

public class GitBatchRebaseResponseDto
{
    public string Operation { get; set; } = "rebase";
    /// <summary>
    /// The counts are plain settable fields, not derived from Results, so the producer has to keep
    /// them consistent with the list.
    /// </summary>
    public int TotalCount { get; set; }
    public int SuccessCount { get; set; }
    public int FailedCount { get; set; }
    public int SkippedCount { get; set; }
    public List<GitBatchRebaseItemResultDto> Results { get; set; } = new();
}

public class GitRemoteSyncResponseDto
{
    public bool Success { get; set; }
    public string Operation { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string? Details { get; set; }
}

/// <summary>
/// Mirrors GitRemoteSyncResponseDto field by field on top of the batch item base, just as the
/// rebase item mirrors its single response.
/// </summary>
public class GitBatchRemoteSyncItemResultDto : GitBatchResultItemDto
{
    public bool Success { get; set; }
    public string Operation { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string? Details { get; set; }
}
