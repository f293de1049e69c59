/*
 * Declares where system-managed storage lives and how it is created: the project and personal data
 * vaults, any system vault by id, and the frontend-config and scheduled-plans directories. Each
 * location has a synchronous Get...PhysicalPath that returns only the path, and an async Ensure...
 * that returns the registry entry or directory info.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface ISystemManagedVaultService
{
    string GetProjectDataVaultPhysicalPath();

    Task<VaultRegistryEntry> EnsureProjectDataVaultAsync(CancellationToken cancellationToken = default);

    string GetPersonalDataVaultPhysicalPath();

    Task<VaultRegistryEntry> EnsurePersonalDataVaultAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Lets a caller test an id before passing it to EnsureSystemManagedVaultAsync.
    /// </summary>
    bool IsSystemManagedVaultId(string id);

    Task<VaultRegistryEntry> EnsureSystemManagedVaultAsync(
        string id,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<VaultRegistryEntry>> EnsureBootstrapSystemManagedVaultsAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<VaultRegistryEntry>> EnsureAllSystemManagedVaultsAsync(CancellationToken cancellationToken = default);

    string GetFrontendConfigDirectoryPhysicalPath();

    Task<FrontendConfigDirectoryInfo> EnsureFrontendConfigDirectoryAsync(CancellationToken cancellationToken = default);

    string GetScheduledPlansDirectoryPhysicalPath();

    Task<ScheduledPlansDirectoryInfo> EnsureScheduledPlansDirectoryAsync(CancellationToken cancellationToken = default);
}
