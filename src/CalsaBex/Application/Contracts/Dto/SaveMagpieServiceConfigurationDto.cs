/*
 * Carries Magpie service settings to save: a base URL, an API key, and a ClearApiKey flag kept
 * apart from the nullable key.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SaveMagpieServiceConfigurationDto
{
    [Id(0)] public string? BaseUrl { get; set; }
    [Id(1)] public string? ApiKey { get; set; }
    [Id(2)] public bool ClearApiKey { get; set; }
}
