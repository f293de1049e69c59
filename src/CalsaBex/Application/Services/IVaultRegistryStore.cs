/*
 * Read and write contract for vault registry entries. In CreateAsync and UpdateAsync the optional
 * git URL comes after the cancellation token. A caller that passes a git URL must either name that
 * argument or also pass a token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface IVaultRegistryStore
{
    Task<IReadOnlyList<VaultRegistryEntry>> ListAsync(CancellationToken cancellationToken = default);

    Task<VaultRegistryEntry?> FindAsync(string id, CancellationToken cancellationToken = default);

    Task<VaultRegistryEntry> CreateAsync(
        string name,
        string type,
        string physicalPath,
        CancellationToken cancellationToken = default,
        string? gitUrl = null);

    Task<VaultRegistryEntry?> UpdateAsync(
        string id,
        string name,
        string type,
        string physicalPath,
        CancellationToken cancellationToken = default,
        string? gitUrl = null);

    /// <summary>
    /// Unlike CreateAsync, the caller supplies the id and cannot pass a git URL, and the method
    /// returns an upsert result, not the entry.
    /// </summary>
    Task<VaultRegistryUpsertResult> UpsertSystemAsync(
        string id,
        string name,
        string type,
        string physicalPath,
        CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default);
}
