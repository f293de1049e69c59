/*
 * One hero's card on the realtime dashboard: identity, icon, executor type, rank, status and
 * grade. Only HeroIcon is nullable, and the other strings default to empty.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroRealtimeDashboardHeroCardDto
{
    [Id(0)] public string HeroId { get; set; } = string.Empty;
    [Id(1)] public string HeroName { get; set; } = string.Empty;
    [Id(2)] public string? HeroIcon { get; set; }
    [Id(3)] public string ExecutorType { get; set; } = string.Empty;
    [Id(4)] public int Rank { get; set; }
    [Id(5)] public string Status { get; set; } = string.Empty;
    [Id(6)] public string Grade { get; set; } = string.Empty;
}
