namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroInputMessageRequestDto
{
    [Id(0)] public string Content { get; set; } = string.Empty;
    [Id(1)] public string SourceContext { get; set; } = string.Empty;
    [Id(2)] public string Timestamp { get; set; } = string.Empty;
}
