/*
 * Looks up a vault registry entry by id and returns a nullable entry.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface IVaultLookup
{
    Task<VaultRegistryEntry?> FindAsync(string id, CancellationToken cancellationToken = default);
}
