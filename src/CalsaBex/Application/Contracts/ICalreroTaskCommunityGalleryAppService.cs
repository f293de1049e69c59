/*
 * Declares the community gallery operations on tasks: reading the index, optionally refreshed,
 * reading one task's detail, and installing or upgrading a task by its ID, with each call
 * cancellable.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ICalreroTaskCommunityGalleryAppService
{
    Task<CommunityGalleryIndexResponseDto> GetIndexAsync(
        bool refresh,
        CancellationToken cancellationToken);

    Task<CommunityGalleryDetailResponseDto> GetDetailAsync(
        string taskId,
        CancellationToken cancellationToken);

    Task<CommunityGalleryInstallResponseDto> InstallAsync(
        string taskId,
        CancellationToken cancellationToken);

    Task<CommunityGalleryUpgradeResponseDto> UpgradeAsync(
        string taskId,
        CancellationToken cancellationToken);
}
