namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// A null member keeps the stored value; a blank (or zero app id) clears it.
/// </summary>
[GenerateSerializer]
public class UpdateSteamConfigRequestDto
{
    [Id(0)] public int? SteamAppId { get; set; }
    [Id(1)] public string? SteamUserId { get; set; }
    [Id(2)] public string? ApiKey { get; set; }
}
