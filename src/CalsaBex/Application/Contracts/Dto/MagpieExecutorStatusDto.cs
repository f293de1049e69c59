namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Whether Magpie manages one executor (from 'magpie ls'); Status is one of MagpieExecutorStatuses.
/// </summary>
[GenerateSerializer]
public class MagpieExecutorStatusDto
{
    [Id(0)] public string ExecutorId { get; set; } = string.Empty;
    [Id(1)] public bool Supported { get; set; }
    [Id(2)] public string Status { get; set; } = string.Empty;
    [Id(3)] public bool Connected { get; set; }
    [Id(4)] public string? MagpieAgentId { get; set; }
    [Id(5)] public string? MagpieModel { get; set; }
    [Id(6)] public string? ConfigFilePath { get; set; }
    [Id(7)] public bool? ConfigPointsAtGateway { get; set; }
    [Id(8)] public string? Reason { get; set; }
    [Id(9)] public DateTimeOffset CheckedAtUtc { get; set; }
}
