namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AchievementEventIngestionResultDto
{
    [Id(0)] public string Daily { get; set; } = string.Empty;
    [Id(1)] public string Global { get; set; } = string.Empty;
}
