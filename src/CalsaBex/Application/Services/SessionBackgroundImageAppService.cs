/*
 * Handles per-user session background images: upload, listing, content lookup and deletion. An
 * upload is checked for type and size and cleared by the domain service. The AVIF converter then
 * turns it into a full image and a thumbnail, which are written through temporary files and
 * recorded as metadata. Paths, metadata, lookups and the per-user limit come from the domain
 * service, while this class handles file writing, cleanup and mapping to DTOs.
 */
using TallaTia.Libs.Imaging;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

[AutoConstructor]
public partial class SessionBackgroundImageAppService : ApplicationService, ISessionBackgroundImageAppService
{
    /// <summary>
    /// Both the content type keys and the extensions compare case-insensitively, so "IMAGE/PNG"
    /// with "photo.PNG" is accepted.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, HashSet<string>> ExtensionsByContentType =
        new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["image/jpeg"] = new(StringComparer.OrdinalIgnoreCase) { ".jpg", ".jpeg" },
            ["image/png"] = new(StringComparer.OrdinalIgnoreCase) { ".png" },
            ["image/webp"] = new(StringComparer.OrdinalIgnoreCase) { ".webp" },
            ["image/gif"] = new(StringComparer.OrdinalIgnoreCase) { ".gif" },
            ["image/avif"] = new(StringComparer.OrdinalIgnoreCase) { ".avif" }
        };

    /// <summary>
    /// Whatever the upload format, the stored image is AVIF, so paths use this extension and
    /// metadata records this content type.
    /// </summary>
    private const string StoredOriginalExtension = ".avif";
    private const string StoredContentType = "image/avif";
    private const string TempFileSuffix = ".tmp";
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes; a size exactly equal passes, since only larger values
    /// are rejected.
    /// </summary>
    private const long MaxFileSizeBytes = 10 * 1024 * 1024;

    private readonly ISessionBackgroundImageDomainService _sessionBackgroundImageDomainService;
    private readonly IAvifConverter _avifConverter;
    private readonly ILogger<SessionBackgroundImageAppService> _logger;

    public async Task<SessionBackgroundImageDto> UploadAsync(
        string userId,
        byte[] fileBytes,
        string fileName,
        string contentType,
        long fileSize,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(fileBytes);

        // The cheap local checks run before the domain service call, and the size checked is the
        // fileSize argument, not fileBytes.Length.
        ValidateUpload(fileName, contentType, fileSize);
        await _sessionBackgroundImageDomainService.ValidateUploadAllowedAsync(userId, cancellationToken);

        var imageId = GenerateImageId();
        var storagePaths = _sessionBackgroundImageDomainService.ResolveStoragePaths(
            userId,
            imageId,
            StoredOriginalExtension);

        Directory.CreateDirectory(storagePaths.UserDirectory);

        try
        {
            // Both conversions start from the same input bytes with different profiles; only the
            // original's byte length, width and height go into the metadata.
            var originalConversion = await _avifConverter.ConvertAsync(
                fileBytes,
                AvifEncodingProfiles.ForSessionOriginal(),
                cancellationToken);
            var thumbnailConversion = await _avifConverter.ConvertAsync(
                fileBytes,
                AvifEncodingProfiles.ForSessionThumbnail(),
                cancellationToken);

            var originalTempPath = $"{storagePaths.StoragePhysicalPath}{TempFileSuffix}";
            var thumbnailTempPath = $"{storagePaths.ThumbnailPhysicalPath}{TempFileSuffix}";

            // Files are written to .tmp siblings and then moved over the final paths, so the final
            // paths receive files only after writing completes.
            await File.WriteAllBytesAsync(originalTempPath, originalConversion.Data, cancellationToken);
            await File.WriteAllBytesAsync(thumbnailTempPath, thumbnailConversion.Data, cancellationToken);

            File.Move(originalTempPath, storagePaths.StoragePhysicalPath, overwrite: true);
            File.Move(thumbnailTempPath, storagePaths.ThumbnailPhysicalPath, overwrite: true);

            var metadata = new SessionBackgroundImageMetadata
            {
                ImageId = imageId,
                UserId = storagePaths.UserId,
                OriginalFileName = fileName,
                ContentType = StoredContentType,
                FileSize = originalConversion.OutputByteLength,
                Width = originalConversion.OutputWidth,
                Height = originalConversion.OutputHeight,
                StoragePath = storagePaths.StorageRelativePath,
                ThumbnailPath = storagePaths.ThumbnailRelativePath,
                CreatedAt = DateTime.UtcNow
            };

            // Metadata is saved only after both files are in place; if saving fails, the catch
            // block removes the files.
            await _sessionBackgroundImageDomainService.SaveMetadataAsync(metadata, cancellationToken);

            return Map(metadata);
        }
        catch (Exception ex)
        {
            // Deletes each file in the user directory whose name starts with the image id and a
            // dot, before the exception is translated.
            CleanupImageFiles(storagePaths.UserDirectory, imageId);

            var mapped = AvifErrorMapping.ToSessionException(ex);
            // If the mapping hands back the same exception object, a bare throw keeps its original
            // stack trace; otherwise the mapped exception replaces it.
            if (ReferenceEquals(mapped, ex))
            {
                throw;
            }

            throw mapped;
        }
    }

    public async Task<SessionBackgroundImageListDto> ListAsync(
        string userId,
        CancellationToken cancellationToken = default)
    {
        // Newest first by CreatedAt; TotalCount is the number returned, and MaxCount is the domain
        // service's per-user limit.
        var images = (await _sessionBackgroundImageDomainService.ListOwnedImagesAsync(userId, cancellationToken))
            .OrderByDescending(image => image.CreatedAt)
            .Select(Map)
            .ToList();

        return new SessionBackgroundImageListDto
        {
            Images = images,
            TotalCount = images.Count,
            MaxCount = _sessionBackgroundImageDomainService.MaxImagesPerUser
        };
    }

    public async Task<SessionBackgroundImageContentResultDto?> GetContentAsync(
        string userId,
        string imageId,
        bool preview = false,
        CancellationToken cancellationToken = default)
    {
        var image = await _sessionBackgroundImageDomainService.FindOwnedImageAsync(userId, imageId, cancellationToken);
        if (image is null)
        {
            return null;
        }

        var previewPath = _sessionBackgroundImageDomainService.ResolvePhysicalPath(image.ThumbnailPath);
        var originalPath = _sessionBackgroundImageDomainService.ResolvePhysicalPath(image.StoragePath);
        // A preview uses the thumbnail only if its file exists and otherwise falls back to the
        // original; a missing chosen file returns null, as when the lookup finds nothing.
        var resolvedPath = preview && File.Exists(previewPath) ? previewPath : originalPath;
        if (!File.Exists(resolvedPath))
        {
            return null;
        }

        // The content type follows the served file's extension and falls back to the stored value;
        // the download name prefers the original upload name.
        return new SessionBackgroundImageContentResultDto
        {
            PhysicalPath = resolvedPath,
            ContentType = ResolveContentType(resolvedPath) ?? image.ContentType,
            DownloadName = string.IsNullOrWhiteSpace(image.OriginalFileName)
                ? Path.GetFileName(resolvedPath)
                : image.OriginalFileName
        };
    }

    public Task DeleteAsync(
        string userId,
        string imageId,
        CancellationToken cancellationToken = default)
    {
        return _sessionBackgroundImageDomainService.DeleteAsync(userId, imageId, cancellationToken);
    }

    private static void ValidateUpload(string fileName, string contentType, long fileSize)
    {
        var extension = Path.GetExtension(fileName);
        // Rejects an unlisted content type, a missing extension, or an extension not paired with
        // that type; "image/png" with "a.jpg" fails.
        if (!ExtensionsByContentType.TryGetValue(contentType, out var allowedExtensions)
            || string.IsNullOrWhiteSpace(extension)
            || !allowedExtensions.Contains(extension))
        {
            throw new BusinessException(
                "PCode.SessionBackgroundImage.InvalidFileType",
                "Invalid file type. Only JPEG, PNG, WEBP, GIF, and AVIF are supported.");
        }

        if (fileSize > MaxFileSizeBytes)
        {
            throw new BusinessException(
                "PCode.SessionBackgroundImage.FileTooLarge",
                "File size exceeds 10MB limit.");
        }
    }

    private static SessionBackgroundImageDto Map(SessionBackgroundImageMetadata image)
    {
        // Url joins user id and image id unescaped, while PreviewUrl escapes the image id and asks
        // for preview=true.
        return new SessionBackgroundImageDto
        {
            ImageId = image.ImageId,
            Url = $"hagibg://{image.UserId}/{image.ImageId}",
            PreviewUrl = $"/api/session-background-images/{Uri.EscapeDataString(image.ImageId)}/content?preview=true",
            OriginalFileName = image.OriginalFileName,
            ContentType = image.ContentType,
            FileSize = image.FileSize,
            Width = image.Width,
            Height = image.Height,
            UploadedAt = image.CreatedAt
        };
    }

    private static string? ResolveContentType(string physicalPath)
    {
        // Unknown extensions give null so the caller can fall back to the stored content type.
        return Path.GetExtension(physicalPath).ToLowerInvariant() switch
        {
            ".avif" => StoredContentType,
            ".webp" => "image/webp",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            _ => null
        };
    }

    private static void CleanupImageFiles(string userDirectory, string imageId)
    {
        if (!Directory.Exists(userDirectory))
        {
            return;
        }

        foreach (var path in Directory.EnumerateFiles(userDirectory, $"{imageId}.*", SearchOption.TopDirectoryOnly))
        {
            File.Delete(path);
        }
    }

    private static string GenerateImageId()
    {
        // UTC time to the second, a dash, then the new Guid as 32 hex digits without dashes.
        return $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}";
    }
}
