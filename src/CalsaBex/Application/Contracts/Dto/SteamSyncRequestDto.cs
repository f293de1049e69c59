namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SteamSyncRequestDto
{
    /// <summary>
    /// "incremental" (the default when blank) or "full".
    /// </summary>
    [Id(0)] public string? Mode { get; set; }
}
