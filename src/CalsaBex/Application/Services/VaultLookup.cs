namespace CalsaBex.Application.Services;

/// <summary>
/// Finds a registered vault by id for path references and session creation.
/// </summary>
public sealed class VaultLookup : IVaultLookup
{
    private readonly IVaultRegistryStore _vaultRegistryStore;

    public VaultLookup(IVaultRegistryStore vaultRegistryStore)
    {
        _vaultRegistryStore = vaultRegistryStore;
    }

    public Task<VaultRegistryEntry?> FindAsync(string id, CancellationToken cancellationToken = default)
    {
        return string.IsNullOrWhiteSpace(id)
            ? Task.FromResult<VaultRegistryEntry?>(null)
            : _vaultRegistryStore.FindAsync(id, cancellationToken);
    }
}
