using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// The Magpie connection settings kept in the frontend config's Magpie section. Reads never return
/// null: with nothing stored the snapshot is empty.
/// </summary>
public sealed class MagpieServiceConfigurationStore
{
    private readonly IFrontendConfigMagpieStore _store;

    public MagpieServiceConfigurationStore(IFrontendConfigMagpieStore store)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
    }

    public async Task<MagpieServiceSettingsSnapshot> GetAsync(CancellationToken cancellationToken = default)
    {
        return await _store.GetMagpieServiceAsync(cancellationToken) ?? new MagpieServiceSettingsSnapshot();
    }

    public Task SaveAsync(MagpieServiceSettingsSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        return _store.SaveMagpieServiceAsync(snapshot, cancellationToken);
    }
}
