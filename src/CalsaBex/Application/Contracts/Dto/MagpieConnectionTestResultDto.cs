namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Outcome of one connection test against the Magpie gateway; Status is one of
/// MagpieConnectionStatuses.
/// </summary>
[GenerateSerializer]
public class MagpieConnectionTestResultDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public bool Success { get; set; }
    [Id(2)] public int LatencyMs { get; set; }
    [Id(3)] public int? HttpStatusCode { get; set; }
    [Id(4)] public string? TestedEndpoint { get; set; }
    [Id(5)] public string Message { get; set; } = string.Empty;
    [Id(6)] public string? AccessPathHint { get; set; }
}
