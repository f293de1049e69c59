/*
 * Stores hero avatar uploads in a shared on-disk library, each avatar as a set of AVIF renditions
 * plus a metadata file, and resolves them for reading or deletion. Upload validates the declared
 * name, type and size, copies the stream to a private temp folder, checks the file's leading
 * bytes, renders every configured size into a staging folder, writes metadata there, and only then
 * moves the finished folder into the library. Reads go through ResolveValidEntryAsync, which
 * accepts a complete AVIF set or upgrades a legacy WebP set on demand. Deletion holds the
 * per-entry lock from HeroCustomAvatarLibrary while removing the folder.
 */
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

[AutoConstructor]
public partial class HeroCustomAvatarStorageService : IHeroCustomAvatarStorageService
{
    private const string UnsupportedTypeMessage = "Hero avatar only supports PNG, JPEG, WebP, and AVIF images.";
    private const string UnsupportedExtensionMessage = "Hero avatar file extension must be .png, .jpg, .jpeg, .webp, or .avif.";

    private readonly IConfiguration _configuration;
    private readonly HeroAvatarAvifRenderer _avifRenderer;
    /// <summary>
    /// Used only when a stored entry lacks a valid AVIF set but still has a legacy WebP set.
    /// </summary>
    private readonly HeroCustomAvatarLegacyFormatMigrator _legacyFormatMigrator;
    private readonly ILogger<HeroCustomAvatarStorageService> _logger;

    internal const string HeroRootDirectoryName = "heroes";
    internal const string SharedAvatarLibraryDirectoryName = "custom-avatar-library";
    internal const string SharedAvatarLibraryManifestFileName = "shared-custom-avatar-library.yaml";
    internal const string MetadataFileName = "metadata.json";

    /// <summary>
    /// fileSize is the caller-reported length, checked before any bytes are read; the actual
    /// content is checked later by its header. Any failure after the temp folder is created still
    /// removes it in the finally block, so no partial avatar reaches the library.
    /// </summary>
    public async Task<HeroCustomAvatarDto> UploadAsync(
        Stream stream,
        string fileName,
        string contentType,
        long fileSize,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream);

        var normalizedFileName = NormalizeRequired(fileName, "Avatar file name is required.");
        var normalizedContentType = NormalizeRequired(contentType, "Avatar content type is required.");
        ValidateUpload(normalizedFileName, normalizedContentType, fileSize);

        var tempRoot = Path.Combine(Path.GetTempPath(), $"hero-avatar-upload-{Guid.NewGuid():N}");
        Directory.CreateDirectory(tempRoot);
        try
        {
            var extension = Path.GetExtension(normalizedFileName);
            // The temp source keeps the uploaded extension; only the renderer reads it.
            var tempSource = Path.Combine(tempRoot, "source" + extension);
            await using (var output = new FileStream(tempSource, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await stream.CopyToAsync(output, cancellationToken);
            }

            ValidateFileSignature(tempSource, normalizedContentType);

            var avatarId = Guid.NewGuid().ToString("N");
            var updatedAtUtc = DateTime.UtcNow;

            var avatarStagingRoot = Path.Combine(tempRoot, "avatar");
            Directory.CreateDirectory(avatarStagingRoot);

            // Every size is rendered before metadata is written, so a metadata file in staging
            // always sits beside a full rendition set.
            foreach (var size in HeroAvatarFormat.Sizes)
            {
                var sizedPath = Path.Combine(avatarStagingRoot, HeroAvatarFormat.BuildSizeFileName(size));
                await _avifRenderer.RenderAsync(tempSource, sizedPath, size, cancellationToken);
            }

            var metadata = new HeroCustomAvatarMetadata(
                avatarId,
                normalizedFileName,
                HeroAvatarFormat.AvifContentType,
                updatedAtUtc);

            await HeroCustomAvatarLibrary.WriteMetadataAtomicallyAsync(
                avatarStagingRoot,
                metadata,
                cancellationToken);

            var targetDirectory = HeroCustomAvatarLibrary.GetAvatarDirectoryPath(_configuration, avatarId);
            // The avatar id is freshly generated, so the target normally does not exist yet;
            // staging first means readers never see a half-written folder.
            ReplaceDirectory(avatarStagingRoot, targetDirectory);

            // Uploads are returned as shared entries, so sortOrder is fixed at 0.
            return BuildDto(metadata, sortOrder: 0);
        }
        finally
        {
            HeroCustomAvatarLibrary.TryDeleteDirectory(tempRoot);
        }
    }

    public async Task<HeroCustomAvatarDto?> GetSharedAvatarAsync(string avatarId, CancellationToken cancellationToken = default)
    {
        var normalized = NormalizeAvatarId(avatarId);
        var entry = await ResolveValidEntryAsync(normalized, cancellationToken);
        return entry is null ? null : BuildDto(entry.Value.Metadata, sortOrder: 0);
    }

    public async Task DeleteSharedAvatarAsync(string avatarId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var normalizedAvatarId = NormalizeAvatarId(avatarId);
        using var _ = await HeroCustomAvatarLibrary.AcquireEntryLockAsync(normalizedAvatarId, cancellationToken);
        var directory = HeroCustomAvatarLibrary.GetAvatarDirectoryPath(_configuration, normalizedAvatarId);
        HeroCustomAvatarLibrary.TryDeleteDirectory(directory);
    }

    /// <summary>
    /// Returns null, not an error, for an unlisted size, unknown id, invalid entry or a missing
    /// rendition file. The download name joins the stored file name's stem with the size, e.g.
    /// "cat.png" at size 128 (if listed) gives "cat-128" plus the AVIF extension.
    /// </summary>
    public async Task<HeroCustomAvatarContentDescriptor?> ResolveContentAsync(
        string avatarId,
        int size,
        CancellationToken cancellationToken = default)
    {
        if (!HeroAvatarFormat.Sizes.Contains(size))
        {
            return null;
        }

        var normalized = NormalizeAvatarId(avatarId);
        var entry = await ResolveValidEntryAsync(normalized, cancellationToken);
        if (entry is null)
        {
            return null;
        }

        var filePath = Path.Combine(entry.Value.DirectoryPath, HeroAvatarFormat.BuildSizeFileName(size));
        if (!File.Exists(filePath))
        {
            return null;
        }

        var fileName = $"{Path.GetFileNameWithoutExtension(entry.Value.Metadata.FileName)}-{size}{HeroAvatarFormat.AvifFileExtension}";
        return new HeroCustomAvatarContentDescriptor(filePath, HeroAvatarFormat.AvifContentType, fileName);
    }

    /// <summary>
    /// Metadata is read first; a folder without it is treated as absent even if image files exist.
    /// Cancellation is not caught, so it still propagates from the migration step.
    /// </summary>
    private async Task<(string DirectoryPath, HeroCustomAvatarMetadata Metadata)?> ResolveValidEntryAsync(
        string avatarId,
        CancellationToken cancellationToken)
    {
        var directoryPath = HeroCustomAvatarLibrary.GetAvatarDirectoryPath(_configuration, avatarId);
        var metadata = await HeroCustomAvatarLibrary.ReadMetadataAsync(directoryPath, cancellationToken);
        if (metadata is null)
        {
            return null;
        }

        if (HeroCustomAvatarLibrary.HasValidAvifSet(directoryPath, metadata))
        {
            return (directoryPath, metadata);
        }

        if (!HeroCustomAvatarLibrary.HasLegacyWebpSet(directoryPath))
        {
            return null;
        }

        try
        {
            await _legacyFormatMigrator.UpgradeEntryAsync(avatarId, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                ex,
                "Legacy hero avatar {AvatarId} could not be upgraded to AVIF and is reported missing.",
                avatarId);
            return null;
        }

        // Metadata is read again because the upgrade may rewrite it; the result is accepted only
        // if the AVIF set now checks out.
        var upgradedMetadata = await HeroCustomAvatarLibrary.ReadMetadataAsync(directoryPath, cancellationToken);
        return upgradedMetadata is not null && HeroCustomAvatarLibrary.HasValidAvifSet(directoryPath, upgradedMetadata)
            ? (directoryPath, upgradedMetadata)
            : null;
    }

    /// <summary>
    /// Content type and extension are checked separately, so a mismatched pair such as a PNG name
    /// with a JPEG type passes here; the header check then ties the bytes to the declared type. A
    /// size of 0 or less is rejected as empty before the upper limit is tested.
    /// </summary>
    private static void ValidateUpload(string fileName, string contentType, long fileSize)
    {
        if (!HeroAvatarFormat.AcceptedUploadContentTypes.Contains(contentType))
        {
            throw new UserFriendlyException(UnsupportedTypeMessage);
        }

        var extension = Path.GetExtension(fileName);
        if (!HeroAvatarFormat.AcceptedUploadExtensions.Contains(extension))
        {
            throw new UserFriendlyException(UnsupportedExtensionMessage);
        }

        if (fileSize <= 0)
        {
            throw new UserFriendlyException("Hero avatar file is empty.");
        }

        if (fileSize > HeroAvatarFormat.MaxUploadBytes)
        {
            throw new UserFriendlyException($"Hero avatar file must be {HeroAvatarFormat.MaxUploadMegabytes} MB or smaller.");
        }
    }

    private static void ValidateFileSignature(string filePath, string contentType)
    {
        // Up to 64 bytes are read from the start of the file; fewer than 8 is treated as
        // unreadable, and the WebP branch additionally needs 12.
        var header = new byte[64];
        int bytesRead;
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            bytesRead = stream.Read(header, 0, header.Length);
        }

        if (bytesRead < 8)
        {
            throw new UserFriendlyException("Hero avatar file is unreadable.");
        }

        var span = header.AsSpan(0, bytesRead);
        // The content type is lowercased before matching, and any type without a branch fails as
        // invalid. AVIF detection is delegated to AvifFileSignature.
        var valid = contentType.ToLowerInvariant() switch
        {
            "image/png" => span[0] == 0x89 && span[1] == (byte)'P' && span[2] == (byte)'N' && span[3] == (byte)'G',
            "image/jpeg" => span[0] == 0xFF && span[1] == 0xD8 && span[2] == 0xFF,
            "image/webp" => bytesRead >= 12
                && span[..4].SequenceEqual("RIFF"u8)
                && span.Slice(8, 4).SequenceEqual("WEBP"u8),
            HeroAvatarFormat.AvifContentType => AvifFileSignature.IsAvifFile(span),
            _ => false
        };

        if (!valid)
        {
            throw new UserFriendlyException("Hero avatar file signature is invalid.");
        }
    }

    /// <summary>
    /// ContentType is always AVIF whatever was uploaded, since only AVIF renditions are stored, and
    /// UploadToken reuses the avatar id. Preview URLs are keyed by the size's string form with
    /// ordinal comparison.
    /// </summary>
    private static HeroCustomAvatarDto BuildDto(HeroCustomAvatarMetadata metadata, int sortOrder)
        => new()
        {
            AvatarId = metadata.AvatarId,
            UploadToken = metadata.AvatarId,
            FileName = metadata.FileName,
            ContentType = HeroAvatarFormat.AvifContentType,
            UpdatedAtUtc = metadata.UpdatedAtUtc,
            SortOrder = sortOrder,
            IsStaged = false,
            PreviewUrlsBySize = HeroAvatarFormat.Sizes.ToDictionary(
                size => size.ToString(),
                size => $"/api/hero-custom-avatar-assets/shared/{metadata.AvatarId}/{size}",
                StringComparer.Ordinal)
        };

    /// <summary>
    /// Returns the trimmed value, so callers store and compare ids and names without surrounding
    /// whitespace; null, empty or whitespace-only input throws with the given message.
    /// </summary>
    private static string NormalizeRequired(string? value, string errorMessage)
    {
        var normalized = value?.Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            throw new UserFriendlyException(errorMessage);
        }

        return normalized;
    }

    private static string NormalizeAvatarId(string avatarId)
        => NormalizeRequired(avatarId, "Avatar id is required.");

    /// <summary>
    /// Any existing target is deleted first so the move cannot merge with old files. Directory.Move
    /// throws IOException when the two paths are on different volumes, as the system temp folder
    /// and the library may be, so the fallback copies the tree and then deletes the source.
    /// </summary>
    private static void ReplaceDirectory(string sourcePath, string targetPath)
    {
        var parent = Path.GetDirectoryName(targetPath);
        if (!string.IsNullOrWhiteSpace(parent))
        {
            Directory.CreateDirectory(parent);
        }

        if (Directory.Exists(targetPath))
        {
            Directory.Delete(targetPath, recursive: true);
        }

        try
        {
            Directory.Move(sourcePath, targetPath);
        }
        catch (IOException)
        {
            CopyDirectory(sourcePath, targetPath);
            Directory.Delete(sourcePath, recursive: true);
        }
    }

    private static void CopyDirectory(string sourcePath, string targetPath)
    {
        // Directories are created in a first pass so empty subfolders are kept; files are then
        // copied, overwriting any file already at the destination.
        Directory.CreateDirectory(targetPath);
        foreach (var directory in Directory.EnumerateDirectories(sourcePath, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(sourcePath, directory);
            Directory.CreateDirectory(Path.Combine(targetPath, relative));
        }

        foreach (var file in Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(sourcePath, file);
            var destination = Path.Combine(targetPath, relative);
            var directory = Path.GetDirectoryName(destination)!;
            Directory.CreateDirectory(directory);
            File.Copy(file, destination, overwrite: true);
        }
    }
}
