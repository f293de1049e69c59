namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ErrorDto
{
    [Id(0)] public string Error { get; set; } = string.Empty;
    [Id(1)] public string ErrorCode { get; set; } = string.Empty;
    [Id(2)] public string CorrelationId { get; set; } = string.Empty;
}
