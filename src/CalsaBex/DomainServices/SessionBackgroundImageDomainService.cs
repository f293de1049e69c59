/*
 * Keeps per-user background images on disk under a "backgrounds" folder in the active data root,
 * with one subfolder per normalized user ID. Each image sits beside a thumbnail and a JSON
 * metadata sidecar, and all three share the image ID as their file name stem. Counting, listing
 * and the upload quota work only from the ".meta.json" sidecars, so an image file without one is
 * invisible to them. FindOwnedImageAsync decides ownership from the sidecar's UserId and from
 * which user folder holds the sidecar. DeleteAsync relies on that check before it removes the
 * image's files and clears any frontend selection of the image. Every path input passes through
 * segment normalization, which rejects separators and "..".
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace CalsaBex.DomainServices;

public class SessionBackgroundImageDomainService(
    IConfiguration configuration,
    IFrontendConfigBackgroundSelectionStore frontendConfigBackgroundSelectionStore,
    ILogger<SessionBackgroundImageDomainService> logger)
    : DomainService, ISessionBackgroundImageDomainService
{
    /// <summary>
    /// Folder name used for blank or whitespace user IDs, so all such callers share one directory.
    /// </summary>
    private const string AnonymousUserId = "anonymous";
    /// <summary>
    /// Sidecar suffix; counting, listing and the ownership lookup all find images by this ending.
    /// </summary>
    private const string MetadataFileSuffix = ".meta.json";
    private const string ThumbnailFileSuffix = ".thumb.avif";
    /// <summary>
    /// Web defaults write camelCase names and read case-insensitively, so sidecars written by
    /// SaveMetadataAsync round-trip through ReadMetadataAsync.
    /// </summary>
    private static readonly JsonSerializerOptions MetadataSerializerOptions = new(JsonSerializerDefaults.Web);

    public int MaxImagesPerUser => 12;

    public async Task ValidateUploadAllowedAsync(
        string userId,
        CancellationToken cancellationToken = default)
    {
        var imageCount = await GetUserImageCountAsync(userId, cancellationToken);
        // The check uses >=, so a user holding 12 sidecars is rejected while one holding 11 may
        // still upload one more.
        if (imageCount >= MaxImagesPerUser)
        {
            throw new BusinessException(
                "CalsaBex.SessionBackgroundImage.QuotaExceeded",
                $"Maximum {MaxImagesPerUser} background images reached. Delete existing images before uploading new ones.",
                logLevel: LogLevel.Warning);
        }
    }

    /// <summary>
    /// Does synchronous file-system work and returns an already-completed task. A blank user ID
    /// counts the anonymous folder.
    /// </summary>
    public Task<int> GetUserImageCountAsync(
        string userId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var userDirectory = GetUserDirectory(userId);
        if (!Directory.Exists(userDirectory))
        {
            return Task.FromResult(0);
        }

        // Only top-level sidecars are counted; image or thumbnail files lacking a sidecar do not
        // use up quota.
        var count = Directory.EnumerateFiles(
                userDirectory,
                $"*{MetadataFileSuffix}",
                SearchOption.TopDirectoryOnly)
            .Count();

        return Task.FromResult(count);
    }

    /// <summary>
    /// Builds forward-slash relative paths prefixed with the user folder, plus absolute paths, for
    /// the image, thumbnail and sidecar. For example, user "u1", image "abc" and extension "PNG"
    /// give "u1/abc.png", "u1/abc.thumb.avif" and "u1/abc.meta.json".
    /// </summary>
    public SessionBackgroundImageStoragePaths ResolveStoragePaths(
        string userId,
        string imageId,
        string extension)
    {
        var normalizedUserId = NormalizeUserId(userId);
        var normalizedImageId = NormalizePathSegment(imageId, "Image ID");
        var normalizedExtension = NormalizeExtension(extension);
        var backgroundRootDirectory = GetBackgroundRootDirectory();
        var userDirectory = Path.Combine(backgroundRootDirectory, normalizedUserId);

        var fileName = normalizedImageId + normalizedExtension;
        var thumbnailFileName = normalizedImageId + ThumbnailFileSuffix;
        var metadataFileName = normalizedImageId + MetadataFileSuffix;

        return new SessionBackgroundImageStoragePaths(
            normalizedUserId,
            backgroundRootDirectory,
            userDirectory,
            Path.Combine(normalizedUserId, fileName).Replace('\\', '/'),
            Path.Combine(normalizedUserId, thumbnailFileName).Replace('\\', '/'),
            Path.Combine(normalizedUserId, metadataFileName).Replace('\\', '/'),
            Path.Combine(userDirectory, fileName),
            Path.Combine(userDirectory, thumbnailFileName),
            Path.Combine(userDirectory, metadataFileName));
    }

    /// <summary>
    /// Blank input maps to the anonymous folder. Any other input is trimmed and validated, and a
    /// UserFriendlyException is thrown if it contains a separator or "..".
    /// </summary>
    public string NormalizeUserId(string userId)
    {
        if (string.IsNullOrWhiteSpace(userId))
        {
            return AnonymousUserId;
        }

        return NormalizePathSegment(userId, "User ID");
    }

    /// <summary>
    /// Maps a stored relative path such as "u1/abc.png" back to a disk path under the background
    /// root. Blank input, rooted input and any path containing ".." are rejected.
    /// </summary>
    public string ResolvePhysicalPath(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            throw new UserFriendlyException(
                "Relative path is invalid.",
                logLevel: LogLevel.Warning);
        }

        // Backslashes are unified to "/" first, so the checks below and the later conversion to
        // the platform separator see one form.
        var normalizedRelativePath = relativePath.Trim().Replace('\\', '/');
        if (Path.IsPathRooted(normalizedRelativePath) ||
            normalizedRelativePath.Contains("..", StringComparison.Ordinal))
        {
            throw new UserFriendlyException(
                "Relative path is invalid.",
                logLevel: LogLevel.Warning);
        }

        // Path.Combine discards its first argument when the second is rooted, which is why rooted
        // input is rejected above.
        return Path.Combine(
            GetBackgroundRootDirectory(),
            normalizedRelativePath.Replace('/', Path.DirectorySeparatorChar));
    }

    /// <summary>
    /// Writes the sidecar for one image after normalizing its IDs and paths. The extension comes
    /// from StoragePath, so the sidecar lands in the same user folder under the same image ID.
    /// </summary>
    public async Task SaveMetadataAsync(
        SessionBackgroundImageMetadata metadata,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(metadata);

        var normalizedImageId = NormalizePathSegment(metadata.ImageId, "Image ID");
        var normalizedUserId = NormalizeUserId(metadata.UserId);
        // Only UserDirectory and MetadataPhysicalPath are used from the result. When StoragePath
        // has no extension, path resolution falls back to ".jpg".
        var paths = ResolveStoragePaths(
            normalizedUserId,
            normalizedImageId,
            Path.GetExtension(metadata.StoragePath));

        // Creates the user folder on first upload; an existing folder is left as is.
        Directory.CreateDirectory(paths.UserDirectory);

        // The copy stores trimmed text, forward-slash paths and the normalized IDs. A default
        // CreatedAt becomes the current UTC time.
        var normalizedMetadata = new SessionBackgroundImageMetadata
        {
            ImageId = normalizedImageId,
            UserId = normalizedUserId,
            OriginalFileName = metadata.OriginalFileName.Trim(),
            ContentType = metadata.ContentType.Trim(),
            FileSize = metadata.FileSize,
            Width = metadata.Width,
            Height = metadata.Height,
            ThumbnailPath = metadata.ThumbnailPath.Replace('\\', '/'),
            StoragePath = metadata.StoragePath.Replace('\\', '/'),
            CreatedAt = metadata.CreatedAt == default ? DateTime.UtcNow : metadata.CreatedAt,
        };

        // FileMode.Create overwrites an existing sidecar for the same image ID. FileShare.None
        // keeps other opens out while the JSON is being written.
        await using var stream = new FileStream(
            paths.MetadataPhysicalPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None);
        await JsonSerializer.SerializeAsync(
            stream,
            normalizedMetadata,
            MetadataSerializerOptions,
            cancellationToken);
    }

    /// <summary>
    /// Returns every sidecar in the user folder that can be read, in file-system enumeration order
    /// with no sorting. Unreadable sidecars are skipped after ReadMetadataAsync logs them.
    /// </summary>
    public async Task<IReadOnlyList<SessionBackgroundImageMetadata>> ListOwnedImagesAsync(
        string userId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var userDirectory = GetUserDirectory(userId);
        if (!Directory.Exists(userDirectory))
        {
            return [];
        }

        var images = new List<SessionBackgroundImageMetadata>();
        foreach (var metadataPath in Directory.EnumerateFiles(
                     userDirectory,
                     $"*{MetadataFileSuffix}",
                     SearchOption.TopDirectoryOnly))
        {
            cancellationToken.ThrowIfCancellationRequested();

            var metadata = await ReadMetadataAsync(metadataPath, cancellationToken);
            if (metadata is not null)
            {
                images.Add(metadata);
            }
        }

        return images;
    }

    /// <summary>
    /// Returns null when no sidecar exists anywhere or the caller's own sidecar cannot be read. It
    /// throws NotOwner when the caller's sidecar names another user, or when another user's folder
    /// holds this image ID.
    /// </summary>
    public async Task<SessionBackgroundImageMetadata?> FindOwnedImageAsync(
        string userId,
        string imageId,
        CancellationToken cancellationToken = default)
    {
        var normalizedUserId = NormalizeUserId(userId);
        var normalizedImageId = NormalizePathSegment(imageId, "Image ID");
        var metadataPath = GetMetadataPhysicalPath(normalizedUserId, normalizedImageId);
        if (File.Exists(metadataPath))
        {
            var metadata = await ReadMetadataAsync(metadataPath, cancellationToken);
            if (metadata is null)
            {
                return null;
            }

            // ReadMetadataAsync has already normalized the stored UserId (a blank one becomes
            // "anonymous"), so this ordinal comparison matches like with like.
            if (!string.Equals(metadata.UserId, normalizedUserId, StringComparison.Ordinal))
            {
                throw new BusinessException(
                    "CalsaBex.SessionBackgroundImage.NotOwner",
                    "You do not have permission to access this background image.",
                    logLevel: LogLevel.Warning);
            }

            return metadata;
        }

        // metadata is the ownership source of truth. A metadata file stored under
        // a different user's directory is a forbidden cross-user reference, not a
        // missing image owned by the current user.
        if (FindForeignOwner(normalizedImageId, normalizedUserId) is not null)
        {
            throw new BusinessException(
                "CalsaBex.SessionBackgroundImage.NotOwner",
                "You do not have permission to access this background image.",
                logLevel: LogLevel.Warning);
        }

        return null;
    }

    public async Task DeleteAsync(
        string userId,
        string imageId,
        CancellationToken cancellationToken = default)
    {
        var normalizedUserId = NormalizeUserId(userId);
        var normalizedImageId = NormalizePathSegment(imageId, "Image ID");
        // A foreign image already throws NotOwner inside the lookup; only a missing or unreadable
        // one reaches the NotFound branch.
        var metadata = await FindOwnedImageAsync(
            normalizedUserId,
            normalizedImageId,
            cancellationToken);

        if (metadata is null)
        {
            throw new BusinessException(
                "CalsaBex.SessionBackgroundImage.NotFound",
                "Background image not found.",
                logLevel: LogLevel.Warning);
        }

        var userDirectory = GetUserDirectory(normalizedUserId);
        // The pattern "abc.*" matches "abc.png", "abc.thumb.avif" and "abc.meta.json" together.
        // ToList fixes the set of files before any of them is deleted.
        var filePaths = Directory.EnumerateFiles(
                userDirectory,
                normalizedImageId + ".*",
                SearchOption.TopDirectoryOnly)
            .ToList();

        foreach (var filePath in filePaths)
        {
            DeleteFileIfExists(filePath);
        }

        // Runs only after the files are gone and receives only the image ID, so the frontend no
        // longer points at a deleted image.
        await frontendConfigBackgroundSelectionStore.ResetSelectedBackgroundImageAsync(
            normalizedImageId,
            cancellationToken);

        logger.LogInformation(
            "Deleted session background image {ImageId} for user {UserId}",
            normalizedImageId,
            normalizedUserId);
    }

    private string GetBackgroundRootDirectory()
    {
        // The root is resolved again on every call from configuration instead of being cached in a
        // field.
        var dataRoot = RuntimePathResolver.ResolveActiveSaveDataRoot(
            RuntimePathsOptions.ResolveConfiguredHome(configuration),
            configuration["DataDir"],
            null);
        return Path.Combine(dataRoot, "backgrounds");
    }

    private string GetUserDirectory(string userId)
    {
        return Path.Combine(GetBackgroundRootDirectory(), NormalizeUserId(userId));
    }

    private string GetMetadataPhysicalPath(string normalizedUserId, string normalizedImageId)
    {
        return Path.Combine(
            GetUserDirectory(normalizedUserId),
            normalizedImageId + MetadataFileSuffix);
    }

    /// <summary>
    /// Walks every user folder except the excluded one and returns the first folder name holding a
    /// sidecar for this image ID. Only the sidecar's existence is checked, not its contents.
    /// </summary>
    private string? FindForeignOwner(string normalizedImageId, string excludedUserId)
    {
        var backgroundRootDirectory = GetBackgroundRootDirectory();
        if (!Directory.Exists(backgroundRootDirectory))
        {
            return null;
        }

        foreach (var ownerDirectory in Directory.EnumerateDirectories(backgroundRootDirectory))
        {
            var ownerUserId = Path.GetFileName(ownerDirectory);
            if (string.Equals(ownerUserId, excludedUserId, StringComparison.Ordinal))
            {
                continue;
            }

            var metadataPath = Path.Combine(
                ownerDirectory,
                normalizedImageId + MetadataFileSuffix);
            if (File.Exists(metadataPath))
            {
                return ownerUserId;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads a sidecar and re-normalizes it. It returns null for JSON null or for any of the caught
    /// exception types.
    /// </summary>
    private async Task<SessionBackgroundImageMetadata?> ReadMetadataAsync(
        string metadataPath,
        CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = new FileStream(
                metadataPath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read);
            var metadata = await JsonSerializer.DeserializeAsync<SessionBackgroundImageMetadata>(
                stream,
                MetadataSerializerOptions,
                cancellationToken);
            if (metadata is null)
            {
                return null;
            }

            // A blank ContentType falls back to "application/octet-stream". A default CreatedAt
            // falls back to the sidecar's file creation time.
            return new SessionBackgroundImageMetadata
            {
                ImageId = NormalizePathSegment(metadata.ImageId, "Image ID"),
                UserId = NormalizeUserId(metadata.UserId),
                OriginalFileName = metadata.OriginalFileName ?? string.Empty,
                ContentType = string.IsNullOrWhiteSpace(metadata.ContentType)
                    ? "application/octet-stream"
                    : metadata.ContentType.Trim(),
                FileSize = metadata.FileSize,
                Width = metadata.Width,
                Height = metadata.Height,
                ThumbnailPath = metadata.ThumbnailPath.Replace('\\', '/'),
                StoragePath = metadata.StoragePath.Replace('\\', '/'),
                CreatedAt = metadata.CreatedAt == default
                    ? File.GetCreationTimeUtc(metadataPath)
                    : metadata.CreatedAt,
            };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or UserFriendlyException)
        {
            logger.LogWarning(
                ex,
                "Failed to read session background image metadata from {MetadataPath}.",
                metadataPath);
            return null;
        }
    }

    /// <summary>
    /// Trims the value and rejects it if empty or if it contains either separator or any "..". For
    /// example, " photo1 " returns "photo1", while "a/b" and "v..2" both throw.
    /// </summary>
    private static string NormalizePathSegment(string value, string parameterName)
    {
        var normalized = value.Trim();
        if (normalized.Length == 0 ||
            normalized.Contains(Path.DirectorySeparatorChar) ||
            normalized.Contains(Path.AltDirectorySeparatorChar) ||
            normalized.Contains("..", StringComparison.Ordinal))
        {
            throw new UserFriendlyException(
                $"{parameterName} is invalid.",
                logLevel: LogLevel.Warning);
        }

        return normalized;
    }

    /// <summary>
    /// Blank input becomes ".jpg". Otherwise a dot is added when the raw value lacks one and the
    /// result is lowercased, so "PNG" gives ".png" and ".Webp " gives ".webp".
    /// </summary>
    private static string NormalizeExtension(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return ".jpg";
        }

        var normalized = extension.StartsWith('.')
            ? extension.Trim()
            : "." + extension.Trim();

        if (normalized.Contains(Path.DirectorySeparatorChar) ||
            normalized.Contains(Path.AltDirectorySeparatorChar) ||
            normalized.Contains("..", StringComparison.Ordinal))
        {
            throw new UserFriendlyException(
                "Image extension is invalid.",
                logLevel: LogLevel.Warning);
        }

        return normalized.ToLowerInvariant();
    }

    private static void DeleteFileIfExists(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
