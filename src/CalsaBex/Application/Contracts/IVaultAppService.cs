/*
 * Declares an ABP vault service. It lists, creates, updates and deletes vaults by string id,
 * browses and previews their files by relative path, and opens a vault in code server.
 */
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Contracts;

public interface IVaultAppService : IApplicationService
{
    Task<VaultListResponseDto> GetListAsync(CancellationToken cancellationToken = default);
    Task<VaultItemDto> CreateAsync(CreateVaultRequestDto input, CancellationToken cancellationToken = default);
    Task<VaultItemDto> UpdateAsync(string id, UpdateVaultRequestDto input, CancellationToken cancellationToken = default);
    /// <summary>
    /// deleteLocalFiles defaults to false, so deleting local files must be requested explicitly.
    /// </summary>
    Task<DeleteVaultResponseDto> DeleteAsync(string id, bool deleteLocalFiles = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// The relative path is optional when listing but required for a preview.
    /// </summary>
    Task<VaultFileListResponseDto> GetFilesAsync(string id, string? relativePath = null, CancellationToken cancellationToken = default);
    Task<VaultFilePreviewResponseDto> GetFilePreviewAsync(string id, string relativePath, CancellationToken cancellationToken = default);
    Task<VsCodeServerLaunchResponseDto> OpenInCodeServerAsync(
        string id,
        string? relativePath = null,
        string? currentInterfaceLanguage = null,
        CancellationToken cancellationToken = default);
}
