namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarPluginAssetDescriptor
{
    [Id(0)] public string PhysicalPath { get; set; } = string.Empty;
}
