/*
 * Fetches the images the current user can reach from the images domain service, then filters,
 * orders, pages and maps them to DTOs in memory, with sizes shown in readable units. Each call
 * passes CurrentUser.Id, so the domain service decides what the user can reach and delete. Listing
 * and bulk delete both go through QueryMatchingImagesAsync, so a bulk delete removes exactly the
 * set that the same filter lists across all pages. The overview joins the domain's counts with the
 * save-folder layout resolved from configuration.
 */
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Models;
using Microsoft.Extensions.Configuration;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Lists, inspects and deletes the stored images the current user can reach, through the images
/// domain service; listing and bulk delete share one filter.
/// </summary>
[AutoConstructor]
public partial class ImageStorageManagementAppService : ApplicationService, IImageStorageManagementAppService
{
    private readonly IImagesDomainService _imagesDomainService;
    /// <summary>
    /// Read only by SaveLayoutResolver when the overview is built.
    /// </summary>
    private readonly IConfiguration _configuration;

    public async Task<ImageStorageOverviewDto> GetImageStorageOverviewAsync(CancellationToken cancellationToken = default)
    {
        var overview = await _imagesDomainService.GetAccessibleImageStorageOverviewAsync(CurrentUser.Id, cancellationToken);
        // The layout is resolved again from configuration on every overview call rather than
        // cached.
        var layout = SaveLayoutResolver.Resolve(_configuration);
        return new ImageStorageOverviewDto
        {
            ActiveSaveId = layout.ActiveSaveId,
            SavesRootPath = layout.SavesRootPath,
            SystemDataRootPath = layout.SystemDataRootPath,
            ActiveSaveDataRootPath = layout.ActiveSaveDataRootPath,
            RootPath = overview.RootPath,
            ImageCount = overview.ImageCount,
            DraftImageCount = overview.DraftImageCount,
            TotalSizeBytes = overview.TotalSizeBytes,
            FormattedTotalSize = FormatBytes(overview.TotalSizeBytes),
            LastModifiedAt = overview.LastModifiedAt
        };
    }

    public async Task<PagedResultDto<ImageStorageFileSummaryDto>> GetImageStorageFilesAsync(
        ImageStorageFileQueryRequestDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        // The whole filtered list is built before paging, so matches.Count is the total across all
        // pages. For example, with 45 matches, SkipCount 40 and MaxResultCount 20, the result
        // holds 5 items and a total of 45.
        var matches = await QueryMatchingImagesAsync(input, cancellationToken);
        // A page size of 0 or less falls back to 20, as for the message database files.
        var take = input.MaxResultCount <= 0 ? 20 : input.MaxResultCount;
        // A negative SkipCount is clamped to 0, so it never throws or skips backwards.
        var items = matches
            .Skip(Math.Max(input.SkipCount, 0))
            .Take(take)
            .Select(image => ToSummary(image, new ImageStorageFileSummaryDto()))
            .ToList();

        return new PagedResultDto<ImageStorageFileSummaryDto>(matches.Count, items);
    }

    public async Task<ImageStorageFileDetailDto> GetImageStorageFileDetailAsync(
        string ownerId,
        string imageId,
        CancellationToken cancellationToken = default)
    {
        var image = await _imagesDomainService.GetAccessibleImageDetailAsync(CurrentUser.Id, ownerId, imageId, cancellationToken);
        if (image is null)
        {
            // An image that is not found or not reachable yields null instead of an exception, so
            // callers must check the result.
            return null!;
        }

        // The detail DTO derives from the summary DTO, so it reuses the same mapping and then adds
        // the file path, which only the detail carries.
        var detail = ToSummary(image, new ImageStorageFileDetailDto());
        detail.FilePath = image.FilePath;
        return detail;
    }

    public async Task<ImageStorageDeleteResultDto> DeleteImageStorageFileAsync(
        string ownerId,
        string imageId,
        CancellationToken cancellationToken = default)
    {
        var result = await _imagesDomainService.DeleteManagedImageAsync(CurrentUser.Id, ownerId, imageId, cancellationToken);
        return new ImageStorageDeleteResultDto
        {
            OwnerId = result.OwnerId,
            ImageId = result.ImageId,
            FileName = result.FileName,
            Success = result.Success,
            Message = result.Message,
            DeletedAt = result.DeletedAt
        };
    }

    public async Task<ImageStorageBulkDeleteResultDto> DeleteImageStorageFilesAsync(
        ImageStorageFileQueryRequestDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        // Every file the filters select is deleted; paging does not narrow a bulk delete.
        var targets = (await QueryMatchingImagesAsync(input, cancellationToken))
            .Select(image => new ManagedImageDeleteTarget { OwnerId = image.OwnerId, ImageId = image.ImageId })
            .ToList();
        // The requested, deleted and failed counts all come from the domain service and are copied
        // through unchanged.
        var result = await _imagesDomainService.DeleteManagedImagesAsync(CurrentUser.Id, targets, cancellationToken);
        return new ImageStorageBulkDeleteResultDto
        {
            RequestedCount = result.RequestedCount,
            DeletedCount = result.DeletedCount,
            FailedCount = result.FailedCount,
            Message = result.Message,
            DeletedAt = result.DeletedAt
        };
    }

    /// <summary>
    /// Owner key and file name match by substring, status exactly, all ignoring case; newest
    /// first, then by file name.
    /// </summary>
    private async Task<List<ManagedImageDescriptor>> QueryMatchingImagesAsync(
        ImageStorageFileQueryRequestDto input,
        CancellationToken cancellationToken)
    {
        // Normalize turns a blank filter into null, which switches that filter off. Other values
        // are trimmed, so OwnerKey " ab " matches an owner id such as "xABy".
        var ownerKey = Normalize(input.OwnerKey);
        var fileName = Normalize(input.FileName);
        var status = Normalize(input.ManagementStatus);
        // All accessible images are loaded first. Every filter and the sort then run in memory
        // over that list.
        var images = await _imagesDomainService.QueryAccessibleImagesAsync(CurrentUser.Id, cancellationToken);

        return images
            .Where(image => ownerKey is null || image.OwnerId.Contains(ownerKey, StringComparison.OrdinalIgnoreCase))
            .Where(image => fileName is null || image.FileName.Contains(fileName, StringComparison.OrdinalIgnoreCase))
            .Where(image => status is null || image.ManagementStatus.Equals(status, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(image => image.LastModifiedAt)
            .ThenBy(image => image.FileName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The generic constraint lets the same field copy fill either DTO type and return the caller's
    /// own type, with no cast.
    /// </summary>
    private static T ToSummary<T>(ManagedImageDescriptor image, T dto) where T : ImageStorageFileSummaryDto
    {
        dto.OwnerId = image.OwnerId;
        dto.OwnerType = image.OwnerType;
        dto.ImageId = image.ImageId;
        dto.FileName = image.FileName;
        dto.SizeBytes = image.SizeBytes;
        dto.FormattedSize = FormatBytes(image.SizeBytes);
        dto.MimeType = image.MimeType;
        dto.LastModifiedAt = image.LastModifiedAt;
        dto.PreviewUrl = image.PreviewUrl;
        dto.ManagementStatus = image.ManagementStatus;
        dto.CanDelete = image.CanDelete;
        return dto;
    }

    private static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit reaches TB, then prints up to two
    /// decimals in the current culture. For example, 1536 gives "1.5 KB", 1023 gives "1023 B" and 0
    /// gives "0 B".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        double value = bytes;
        var order = 0;

        // The unit stops at TB, so 2^50 bytes prints as "1024 TB". A negative size never enters
        // the loop and stays in bytes.
        while (value >= 1024 && order < sizes.Length - 1)
        {
            value /= 1024;
            order++;
        }

        return $"{value:0.##} {sizes[order]}";
    }
}
