namespace CalsaBex.DomainServices.Contracts;

/// <summary>
/// Batch push/pull result. Like GitBatchRebaseResponseDto, the totals are stored, so whoever fills
/// this type must keep them consistent with Results.
/// </summary>
public class GitBatchRemoteSyncResponseDto
{
    public string Operation { get; set; } = string.Empty;
    public int TotalCount { get; set; }
    public int SuccessCount { get; set; }
    public int FailedCount { get; set; }
    public int SkippedCount { get; set; }
    public List<GitBatchRemoteSyncItemResultDto> Results { get; set; } = new();
}
