namespace CalsaBex.Application;

/// <summary>
/// Describes a manifest-backed voice reminder plugin asset resolved from its synced directory.
/// </summary>
public sealed class VoiceReminderPluginAssetDescriptor
{
    /// <summary>
    /// Gets the physical path of the asset inside the synced plugin directory.
    /// </summary>
    public required string PhysicalPath { get; init; }
}
