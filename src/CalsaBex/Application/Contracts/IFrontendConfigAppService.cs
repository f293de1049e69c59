/*
 * Reads, updates and resets notifications in the frontend configuration, and uploads a brand logo;
 * every call returns the full resulting configuration, so callers need no follow-up read.
 */
using Volo.Abp.Application.Services;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IFrontendConfigAppService : IApplicationService
{
    Task<FrontendConfigResponseDto> GetAsync(CancellationToken cancellationToken = default);
    Task<FrontendConfigResponseDto> UpdateAsync(UpdateFrontendConfigRequestDto input, CancellationToken cancellationToken = default);
    Task<FrontendConfigResponseDto> ResetNotificationsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The logo arrives as a raw stream together with its file name and content type.
    /// </summary>
    Task<FrontendConfigResponseDto> UploadBrandLogoAsync(
        Stream file,
        string fileName,
        string contentType,
        CancellationToken cancellationToken = default);
}
