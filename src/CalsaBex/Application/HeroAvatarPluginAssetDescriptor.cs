namespace CalsaBex.Application;

/// <summary>
/// A plugin asset file that may be served: its checked location on disk.
/// </summary>
public sealed class HeroAvatarPluginAssetDescriptor
{
    public required string PhysicalPath { get; init; }
}
