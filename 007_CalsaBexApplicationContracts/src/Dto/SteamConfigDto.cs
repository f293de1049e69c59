namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The stored Steam settings as shown to the caller; the API key itself is never returned, only
/// whether one is stored.
/// </summary>
[GenerateSerializer]
public class SteamConfigDto
{
    [Id(0)] public int? SteamAppId { get; set; }
    [Id(1)] public string? SteamUserId { get; set; }
    [Id(2)] public bool HasApiKey { get; set; }
}
