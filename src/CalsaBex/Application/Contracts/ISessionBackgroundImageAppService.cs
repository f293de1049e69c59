/*
 * Declares per-user storage of session background images: upload, list, fetch content and delete,
 * each scoped by a user id string.
 */
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Contracts;

public interface ISessionBackgroundImageAppService
    : IApplicationService
{
    /// <summary>
    /// The upload takes the raw bytes together with a separate file size, name and content type.
    /// </summary>
    Task<SessionBackgroundImageDto> UploadAsync(
        string userId,
        byte[] fileBytes,
        string fileName,
        string contentType,
        long fileSize,
        CancellationToken cancellationToken = default);

    Task<SessionBackgroundImageListDto> ListAsync(
        string userId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// preview defaults to false, so a caller passes true to request the preview form.
    /// </summary>
    Task<SessionBackgroundImageContentResultDto> GetContentAsync(
        string userId,
        string imageId,
        bool preview = false,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(
        string userId,
        string imageId,
        CancellationToken cancellationToken = default);
}
