#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IProjectScopedVaultResolver
{
    /// <summary>
    /// Lists the vaults scoped to one project.
    /// </summary>
    Task<VaultListResponseDto> ListForProjectAsync(
        Guid projectId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves one project-scoped vault, verifies its saved workspace exists, and
    /// returns a detached registry snapshot only after the workspace check passes.
    /// </summary>
    Task<VaultRegistryEntry?> TryResolveAsync(
        string vaultId,
        CancellationToken cancellationToken = default);
}
