namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One local achievement with its Steam counterpart and the state Steam reports for it.
/// </summary>
[GenerateSerializer]
public class SteamAchievementDto
{
    [Id(0)] public string LocalAchievementId { get; set; } = string.Empty;
    [Id(1)] public string SteamAchievementId { get; set; } = string.Empty;
    [Id(2)] public bool ReturnedBySteam { get; set; }
    [Id(3)] public bool Achieved { get; set; }
    [Id(4)] public DateTimeOffset? UnlockedAtUtc { get; set; }
}
