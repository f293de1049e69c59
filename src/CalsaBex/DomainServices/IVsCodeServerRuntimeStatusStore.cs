using CalsaBex.Orleans;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.DomainServices;

/// <summary>
/// Stores the latest known VS Code Server managed runtime snapshot.
/// </summary>
public interface IVsCodeServerRuntimeStatusStore
{
    /// <summary>
    /// Retrieves the current runtime snapshot. Returns default snapshot if none exists.
    /// </summary>
    Task<VsCodeServerRuntimeSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the current runtime snapshot.
    /// </summary>
    Task SetSnapshotAsync(VsCodeServerRuntimeSnapshot snapshot, CancellationToken cancellationToken = default);
}
