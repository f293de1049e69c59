namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroInputMessageResponseDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
}
