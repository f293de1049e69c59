namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The API key itself is never returned, only whether one is stored.
/// </summary>
[GenerateSerializer]
public class SteamConfigDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public bool AchievementSyncEnabled { get; set; }
    [Id(2)] public int? SteamAppId { get; set; }
    [Id(3)] public string? SteamUserId { get; set; }
    [Id(4)] public bool HasApiKey { get; set; }
}
