namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionLocalImageContent
{
    [Id(0)] public string Content { get; set; } = string.Empty;
    [Id(1)] public string ContentType { get; set; } = string.Empty;
    [Id(2)] public string FileName { get; set; } = string.Empty;
    [Id(3)] public int Length { get; set; }
}
