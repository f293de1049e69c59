namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ChatHeroSummaryDto
{
    [Id(0)] public string? SecondaryModelLabel { get; set; }
    [Id(1)] public string HeroId { get; set; } = string.Empty;
    [Id(2)] public string Name { get; set; } = string.Empty;
    [Id(3)] public string? Description { get; set; }
    [Id(4)] public string? Icon { get; set; }
    [Id(5)] public string ExecutorType { get; set; } = string.Empty;
    [Id(6)] public string AgentCliId { get; set; } = string.Empty;
    [Id(7)] public string? AgentCliName { get; set; }
    [Id(8)] public string? AgentCliIcon { get; set; }
    [Id(9)] public string ModelId { get; set; } = string.Empty;
    [Id(10)] public string? ModelName { get; set; }
    [Id(11)] public string? ModelIcon { get; set; }
}
