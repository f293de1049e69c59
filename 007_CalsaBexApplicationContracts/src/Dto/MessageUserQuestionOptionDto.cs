namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MessageUserQuestionOptionDto
{
    [Id(0)] public string Label { get; set; } = string.Empty;
    [Id(1)] public string? Description { get; set; }
}
