/*
 * Image storage management: an overview, a paged file list from a query, per-file detail and
 * deletion addressed by owner id plus image id, and a bulk delete.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using Volo.Abp.Application.Dtos;

namespace CalsaBex.Application.Services;

public interface IImageStorageManagementAppService
{
    Task<ImageStorageOverviewDto> GetImageStorageOverviewAsync(CancellationToken cancellationToken = default);

    Task<PagedResultDto<ImageStorageFileSummaryDto>> GetImageStorageFilesAsync(
        ImageStorageFileQueryRequestDto input, CancellationToken cancellationToken = default);

    Task<ImageStorageFileDetailDto> GetImageStorageFileDetailAsync(
        string ownerId, string imageId, CancellationToken cancellationToken = default);

    Task<ImageStorageDeleteResultDto> DeleteImageStorageFileAsync(
        string ownerId, string imageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk deletion takes the same query DTO type as the paged listing above.
    /// </summary>
    Task<ImageStorageBulkDeleteResultDto> DeleteImageStorageFilesAsync(
        ImageStorageFileQueryRequestDto input, CancellationToken cancellationToken = default);
}
