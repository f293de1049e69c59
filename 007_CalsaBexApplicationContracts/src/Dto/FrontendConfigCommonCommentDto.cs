using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigCommonCommentDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
    [Id(2)] public string? Content { get; set; }
    [Id(3)] public string? Icon { get; set; }
    [Id(4)] public string? Color { get; set; }
    [Id(5)] public bool IsDefault { get; set; }
    [Id(6)] public DateTime CreatedAt { get; set; }
    [Id(7)] public DateTime? UpdatedAt { get; set; }
}
