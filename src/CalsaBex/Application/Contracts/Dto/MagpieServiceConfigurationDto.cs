namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The stored Magpie connection as the interface sees it: the key itself is never sent back, only
/// whether one is stored.
/// </summary>
[GenerateSerializer]
public class MagpieServiceConfigurationDto
{
    [Id(0)] public string? BaseUrl { get; set; }
    [Id(1)] public bool HasApiKey { get; set; }
    [Id(2)] public DateTimeOffset? UpdatedAtUtc { get; set; }
}
