using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// The skill gallery with its operations: searching the online gallery, a gallery skill's detail and install
/// context, installing it (in one call or as a stream of progress events), uninstalling a local skill and the
/// trusted skill providers, beside the local skills and skill bases of <see cref="ISkillGalleryAppService"/>.
/// </summary>
public interface ISkillGalleryOperationsAppService : ISkillGalleryAppService
{
    Task<UninstallLocalSkillResultDto> UninstallLocalSkillAsync(
        UninstallLocalSkillRequestDto input,
        CancellationToken cancellationToken = default);

    Task<SkillGalleryResponseDto> GetSkillGalleryAsync(string? query, CancellationToken cancellationToken = default);

    Task<SkillGalleryDetailDto> GetSkillGalleryDetailAsync(
        string? id,
        string? source,
        CancellationToken cancellationToken = default);

    Task<SkillGalleryInstallContextDto> GetSkillGalleryInstallContextAsync(
        string? id,
        string? source,
        CancellationToken cancellationToken = default);

    Task<TrustedSkillProviderListResponseDto> GetTrustedSkillProvidersAsync(CancellationToken cancellationToken = default);

    Task<TrustedSkillProviderListResponseDto> UpsertTrustedSkillProviderAsync(
        UpsertTrustedSkillProviderRequestDto input,
        CancellationToken cancellationToken = default);

    Task<TrustedSkillProviderListResponseDto> DeleteTrustedSkillProviderAsync(
        DeleteTrustedSkillProviderRequestDto input,
        CancellationToken cancellationToken = default);

    Task<TrustedSkillProviderListResponseDto> ResetTrustedSkillProvidersAsync(CancellationToken cancellationToken = default);

    Task<InstallSkillResultDto> InstallSkillAsync(
        InstallSkillRequestDto input,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<InstallSkillStreamEventDto> StreamInstallSkillAsync(
        InstallSkillRequestDto input,
        CancellationToken cancellationToken = default);
}
