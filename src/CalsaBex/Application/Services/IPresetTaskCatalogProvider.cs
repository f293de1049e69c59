namespace CalsaBex.Application.Services;

/// <summary>
/// Loads the task preset catalog from the configured preset folders.
/// </summary>
public interface IPresetTaskCatalogProvider
{
    Task<PresetTaskCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);

    IReadOnlyList<PresetTaskEffectiveGroup> GetEffectiveGroups();
}
