namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// Result of purging archived sessions: whether it ran and how many sessions were removed.
/// </summary>
[GenerateSerializer]
public class CleanArchivedResultDto
{
    [Id(0)] public bool Success { get; set; }
    [Id(1)] public int DeletedSessionCount { get; set; }
}
