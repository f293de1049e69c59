namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Error body returned by the controllers; ErrorCode is set only where the caller has a stable code.
/// </summary>
[GenerateSerializer]
public class ErrorDto
{
    [Id(0)] public string Error { get; set; } = string.Empty;
    [Id(1)] public string? ErrorCode { get; set; }
    [Id(2)] public string? CorrelationId { get; set; }
}
