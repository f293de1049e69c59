namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// Result of purging archived sessions: whether it ran, how many sessions and messages were
/// removed, and Error carries a failure message instead of an exception.
/// </summary>
[GenerateSerializer]
public class CleanArchivedResultDto
{
    [Id(0)] public bool Success { get; set; }
    [Id(1)] public int DeletedSessionCount { get; set; }
    [Id(2)] public int DeletedMessageCount { get; set; }
    [Id(3)] public string? Error { get; set; }
}
