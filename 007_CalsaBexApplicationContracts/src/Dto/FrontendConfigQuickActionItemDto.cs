using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigQuickActionItemDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string? Icon { get; set; }
    [Id(3)] public string Command { get; set; } = string.Empty;
    [Id(4)] public string TerminalBehavior { get; set; } = string.Empty;
    [Id(5)] public int DisplayOrder { get; set; }
    [Id(6)] public DateTime CreatedAt { get; set; }
    [Id(7)] public DateTime? UpdatedAt { get; set; }
}
