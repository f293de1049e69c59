namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// Result of purging archived sessions; the counts report what was removed and Error carries a
/// failure message instead of an exception.
/// </summary>
public class CleanArchivedResultDto
{
    public bool Success { get; set; }
    public int DeletedSessionCount { get; set; }
    public int DeletedMessageCount { get; set; }
    public string? Error { get; set; }
}
