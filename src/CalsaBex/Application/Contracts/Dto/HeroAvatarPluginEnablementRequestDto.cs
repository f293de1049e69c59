/*
 * Asks for the plugin with this catalog key to be turned on or off.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarPluginEnablementRequestDto
{
    [Id(0)] public string CatalogKey { get; set; } = string.Empty;
    [Id(1)] public bool IsEnabled { get; set; }
}
