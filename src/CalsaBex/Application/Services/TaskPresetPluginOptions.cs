namespace CalsaBex.Application.Services;

/// <summary>
/// Bound from the "TaskPresetPlugins" configuration section: the folders that CalreroTask presets
/// are loaded from. With no group configured the host fills in the default groups.
/// </summary>
public sealed class TaskPresetPluginOptions
{
    public List<TaskPresetPluginGroupOptions> PresetGroups { get; set; } = [];
}

/// <summary>
/// One folder of task presets.
/// </summary>
public sealed class TaskPresetPluginGroupOptions
{
    public string GroupId { get; set; } = string.Empty;

    public string DirectoryPath { get; set; } = string.Empty;

    /// <summary>
    /// Where the presets come from: "hagitask", "community" or "bundled".
    /// </summary>
    public string SourceKind { get; set; } = string.Empty;

    /// <summary>
    /// A missing folder of an optional group is skipped rather than reported.
    /// </summary>
    public bool Optional { get; set; }

    /// <summary>
    /// False keeps the group's presets out of the catalog (disabled community presets).
    /// </summary>
    public bool IncludeInCatalog { get; set; } = true;
}
