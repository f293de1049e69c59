namespace CalsaBex.Application.Services;

/// <summary>
/// The task presets loaded at one time: the active ones, the ones that failed validation, and, for
/// the management views, every loaded preset with its enablement.
/// </summary>
/// <param name="FilePath">The preset folders the snapshot was loaded from.</param>
/// <param name="Fingerprint">Changes whenever a loaded manifest changes.</param>
public sealed record PresetTaskCatalogSnapshot(
    string FilePath,
    string Fingerprint,
    IReadOnlyList<PresetTaskDefinition> Items,
    IReadOnlyList<PresetTaskDisabledDefinition> DisabledItems,
    IReadOnlyList<PresetTaskCatalogManagementItem>? ManagementItems)
{
    public PresetTaskDefinition? FindById(string presetTaskId)
        => Items.FirstOrDefault(item => string.Equals(item.Id, presetTaskId?.Trim(), StringComparison.OrdinalIgnoreCase));

    public PresetTaskDisabledDefinition? FindDisabledById(string presetTaskId)
        => DisabledItems.FirstOrDefault(item => string.Equals(item.Id, presetTaskId?.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// An active preset wins over a disabled one with the same id.
    /// </summary>
    public PresetTaskCatalogLookupResult Lookup(string presetTaskId)
    {
        var active = FindById(presetTaskId);
        return new PresetTaskCatalogLookupResult(presetTaskId?.Trim() ?? string.Empty, active, active is null ? FindDisabledById(presetTaskId) : null);
    }

    /// <summary>
    /// The scenes of the first active preset, in catalog order, whose scene provider is the given
    /// one; null when no active preset provides it.
    /// </summary>
    public PresetTaskSceneProviderProjection? ResolveSceneProviderProjection(string provider)
    {
        var owner = Items.FirstOrDefault(item =>
            item.Scene is not null && string.Equals(item.Scene.Provider, provider, StringComparison.OrdinalIgnoreCase));
        return owner is null
            ? null
            : new PresetTaskSceneProviderProjection(owner.Id, owner.Scene!.Provider, owner.Scene.DefaultSceneKey, owner.Scene.Registrations);
    }
}

/// <summary>
/// A preset that was found but not activated, with the reasons.
/// </summary>
public sealed record PresetTaskDisabledDefinition(
    string Id,
    string GroupId,
    string SourceKind,
    string Status,
    string? PluginRootPath,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

public sealed record PresetTaskCatalogManagementItem(PresetTaskDefinition Definition, bool Enabled);

/// <summary>
/// The scenes that one preset provides to a scene provider (such as the UI master).
/// </summary>
public sealed record PresetTaskSceneProviderProjection(
    string PresetTaskId,
    string Provider,
    string DefaultSceneKey,
    IReadOnlyList<PresetTaskSceneRegistrationDefinition> Registrations);

/// <summary>
/// A preset folder as the catalog reads it, after the configured groups are resolved.
/// </summary>
public sealed record PresetTaskEffectiveGroup(
    string GroupId,
    string DirectoryPath,
    string SourceKind,
    bool Optional,
    bool IncludeInCatalog);

public sealed record PresetTaskCatalogLookupResult(
    string PresetTaskId,
    PresetTaskDefinition? ActiveDefinition,
    PresetTaskDisabledDefinition? DisabledDefinition)
{
    /// <summary>
    /// Tells an unknown id from a disabled preset, naming the first diagnostic of the latter.
    /// </summary>
    public string BuildUnavailableMessage()
    {
        if (DisabledDefinition is null)
        {
            return $"Preset task '{PresetTaskId}' was not found.";
        }

        var reason = DisabledDefinition.Diagnostics.FirstOrDefault()?.Message;
        return string.IsNullOrWhiteSpace(reason)
            ? $"Preset task '{PresetTaskId}' is disabled ({DisabledDefinition.Status})."
            : $"Preset task '{PresetTaskId}' is disabled ({DisabledDefinition.Status}): {reason}";
    }
}
