using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.DomainServices.Models;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Options;
using CalsaBex.Models;
using Configuration = Microsoft.Extensions.Configuration;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace CalsaBex.DomainServices;

/// <summary>
/// 图片域服务实现
/// </summary>
public class ImagesDomainService : DomainService, IImagesDomainService
{
    /// <summary>
    /// Compared case-insensitively, so "IMAGE/PNG" passes; ValidateImage checks it against the
    /// content type the caller declares, not against the file bytes.
    /// </summary>
    private static readonly HashSet<string> SupportedContentTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "image/jpeg",
        "image/png",
        "image/webp",
        "image/gif",
        "image/svg+xml"
    };

    /// <summary>
    /// Entries carry the leading dot because Path.GetExtension and FileInfo.Extension include it;
    /// IsManagedImageFile also uses this set, so files with other extensions are hidden from
    /// management listings while the "{id}.*" lookups can still find them.
    /// </summary>
    private static readonly HashSet<string> SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".webp", ".gif", ".svg"
    };

    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes; ValidateImage rejects only sizes strictly greater than
    /// this.
    /// </summary>
    private const long MaxFileSize = 10 * 1024 * 1024; // 10MB
    /// <summary>
    /// Marker file kept inside each draft owner directory; GetSessionImagesAsync and
    /// IsManagedImageFile exclude it by name, so it never shows up as an image.
    /// </summary>
    private const string DraftOwnerMetadataFileName = ".draft-owner";
    /// <summary>
    /// Written as the draft marker when no user is signed in, and used as the profile suffix for a
    /// null user; both access checks treat it as open to every caller.
    /// </summary>
    private const string AnonymousDraftOwnerMarker = "anonymous";
    /// <summary>
    /// Read directly by GetImagesRootPath for the raw "ImagesStorage:DirectoryPath" and "DataDir"
    /// keys, alongside the bound options.
    /// </summary>
    private readonly Configuration.IConfiguration _configuration;
    private readonly IOptions<ImagesStorageOptions> _imagesStorageOptions;
    private readonly ISessionRepository _sessionRepository;
    private readonly ILogger<ImagesDomainService> _logger;

    public ImagesDomainService(
        Configuration.IConfiguration configuration,
        IOptions<ImagesStorageOptions> imagesStorageOptions,
        ISessionRepository sessionRepository,
        ILogger<ImagesDomainService> logger)
    {
        _configuration = configuration;
        _imagesStorageOptions = imagesStorageOptions;
        _sessionRepository = sessionRepository;
        _logger = logger;
    }

    /// <inheritdoc />
    public bool IsDraftOwnerId(string ownerId)
    {
        // Null or blank input returns false rather than throwing, so callers can test IDs that
        // have not been normalized yet.
        if (string.IsNullOrWhiteSpace(ownerId))
        {
            return false;
        }

        // Trimmed and case-insensitive, so " DRAFT-x" counts as a draft even though the directory
        // path is built from the normalized (trimmed) value.
        return ownerId.Trim().StartsWith("draft-", StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    public bool IsProfileOwnerId(string ownerId)
    {
        if (string.IsNullOrWhiteSpace(ownerId))
        {
            return false;
        }

        // Same trim and case rules as IsDraftOwnerId, applied to the "profile-" prefix.
        return ownerId.Trim().StartsWith("profile-", StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    public string CreateProfileOwnerId(Guid? currentUserId)
    {
        // The "D" format gives the hyphenated 36-character GUID, e.g.
        // "profile-0f8fad5b-d9cb-469f-a165-70867728950e"; a null user gives "profile-anonymous".
        var ownerSuffix = currentUserId?.ToString("D") ?? AnonymousDraftOwnerMarker;
        return "profile-" + ownerSuffix;
    }

    /// <inheritdoc />
    public Task<bool> CanAccessProfileOwnerAsync(string ownerId, Guid? currentUserId)
    {
        // Normalization throws UserFriendlyException on blank input or path characters before the
        // prefix test runs, so an invalid ID never yields false here.
        var normalizedOwnerId = NormalizeSessionId(ownerId);
        if (!IsProfileOwnerId(normalizedOwnerId))
        {
            return Task.FromResult(false);
        }

        // Strips the prefix: "profile-abc" leaves "abc", and "profile-" alone leaves an empty
        // string.
        var ownerValue = normalizedOwnerId.Substring("profile-".Length);
        // An empty suffix or the anonymous marker makes the profile directory open to every
        // caller.
        if (string.IsNullOrWhiteSpace(ownerValue) ||
            string.Equals(ownerValue, AnonymousDraftOwnerMarker, StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult(true);
        }

        // A suffix that is neither anonymous nor a GUID is always denied.
        if (!Guid.TryParse(ownerValue, out var ownerGuid))
        {
            return Task.FromResult(false);
        }

        // Only signed-in callers are compared against the embedded GUID; a caller with no user ID
        // is allowed on any GUID profile.
        if (!currentUserId.HasValue)
        {
            return Task.FromResult(true);
        }

        // Guid equality ignores string case and formatting, so an uppercase GUID suffix still
        // matches the same user.
        return Task.FromResult(ownerGuid == currentUserId.Value);
    }

    /// <inheritdoc />
    public async Task<ImageUploadResponseDto> UploadImageAsync(Stream file, string sessionId, string fileName,
        string contentType, Guid? currentUserId = null)
    {
        // Validate session ID to prevent path traversal
        var normalizedSessionId = NormalizeSessionId(sessionId);

        // Validate the image
        var (isValid, errorMessage) = ValidateImage(fileName, contentType, -1);

        // ValidateImage receives -1 as the size, so only the content type and extension can fail
        // here; -1 is never above MaxFileSize.
        if (!isValid)
        {
            throw new UserFriendlyException(errorMessage, logLevel: LogLevel.Warning);
        }

        // The root is recomputed on each call from configuration, not cached in a field.
        var imagesRootPath = GetImagesRootPath();

        // Create session directory if it doesn't exist
        var sessionDirectory = GetOwnerDirectory(imagesRootPath, normalizedSessionId);
        // The directory must exist before the stream is opened; CreateDirectory does nothing when
        // it is already there.
        Directory.CreateDirectory(sessionDirectory);
        // Only draft owners get a marker; session and profile directories are never given one.
        if (IsDraftOwnerId(normalizedSessionId))
        {
            // With allowExistingMismatch false, a signed-in user uploading into a draft claimed by
            // another user gets an exception before any image bytes are written; the first upload
            // claims an unclaimed draft.
            await EnsureDraftOwnerMetadataAsync(normalizedSessionId, currentUserId, allowExistingMismatch: false);
        }

        // Generate image ID and determine filename
        var imageId = GenerateImageId();

        // Preserve original extension from fileName or use .jpg as fallback
        var extension = GetExtensionFromFileName(fileName);
        // The extension comes from the caller's file name, lowercased, and has already passed
        // validation; a name without an extension is stored as ".jpg", e.g. "{timestamp}-{8
        // hex}.jpg".
        var storageFileName = $"{imageId}{extension}";
        // Both segments were checked for separators and "..", so the combined path stays inside
        // the owner directory.
        var storagePath = Path.Combine(sessionDirectory, storageFileName);

        // Save the file without modification for reliability
        await using var fileStream = new FileStream(storagePath, FileMode.Create, FileAccess.Write, FileShare.None);
        // Copies from the stream's current position to its end; the bytes are stored unchanged,
        // with no decoding or resizing.
        await file.CopyToAsync(fileStream);
        // Flushing before FileInfo is read makes the reported Length include the buffered bytes.
        await fileStream.FlushAsync();

        var fileInfo = new FileInfo(storagePath);
        // The upload time is the file system's creation time, not a stored timestamp.
        var uploadedAt = fileInfo.CreationTimeUtc;

        _logger.LogInformation("Image uploaded: {ImageId}, Owner: {OwnerId}, Path: {Path}, FileSize: {FileSize}",
            imageId, normalizedSessionId, storagePath, fileInfo.Length);

        // FileName echoes the caller's original name, while the file on disk is named after the
        // generated ID; FileSize is the byte count actually written.
        return new ImageUploadResponseDto
        {
            ImageId = imageId,
            SessionId = normalizedSessionId,
            CalreroImageUrl = BuildCalreroImageUrl(normalizedSessionId, imageId),
            PreviewUrl = BuildPreviewUrl(normalizedSessionId, imageId),
            FileName = fileName,
            FileSize = fileInfo.Length,
            ContentType = contentType,
            UploadedAt = uploadedAt
        };
    }

    /// <inheritdoc />
    public async Task<DraftOwnerAccessState> GetDraftOwnerAccessStateAsync(string ownerId, Guid? currentUserId, bool allowMissing)
    {
        var normalizedOwnerId = NormalizeSessionId(ownerId);
        // A non-draft ID throws instead of returning a state, so callers must check the prefix
        // first when mixing owner kinds.
        if (!IsDraftOwnerId(normalizedOwnerId))
        {
            throw new UserFriendlyException("Draft owner ID is invalid.", logLevel: LogLevel.Warning);
        }

        var ownerDirectory = GetOwnerDirectory(GetImagesRootPath(), normalizedOwnerId);
        // allowMissing lets a fresh draft ID count as Allowed before its first upload creates the
        // directory; otherwise a missing directory reports NotFound.
        if (!Directory.Exists(ownerDirectory))
        {
            return allowMissing
                ? DraftOwnerAccessState.Allowed
                : DraftOwnerAccessState.NotFound;
        }

        var metadataPath = GetDraftOwnerMetadataPath(normalizedOwnerId);
        // A draft directory without a marker is treated as unclaimed and open.
        if (!File.Exists(metadataPath))
        {
            return DraftOwnerAccessState.Allowed;
        }

        // Trimmed so that a trailing newline or space in the marker file does not break the
        // comparison below.
        var ownerMarker = (await File.ReadAllTextAsync(metadataPath)).Trim();
        if (!currentUserId.HasValue)
        {
            // A caller without a user ID is allowed on any existing draft, whoever claimed it.
            return DraftOwnerAccessState.Allowed;
        }

        // An empty or anonymous marker leaves the draft open to signed-in users as well.
        if (string.IsNullOrWhiteSpace(ownerMarker) ||
            string.Equals(ownerMarker, AnonymousDraftOwnerMarker, StringComparison.OrdinalIgnoreCase))
        {
            return DraftOwnerAccessState.Allowed;
        }

        // The marker was written with Guid.ToString(), which is the same "D" format used here, and
        // it is compared case-insensitively; any other marker gives Unauthorized.
        return string.Equals(ownerMarker, currentUserId.Value.ToString(), StringComparison.OrdinalIgnoreCase)
            ? DraftOwnerAccessState.Allowed
            : DraftOwnerAccessState.Unauthorized;
    }

    /// <inheritdoc />
    public Task<bool> DeleteImageAsync(string sessionId, string imageId)
    {
        var normalizedSessionId = NormalizeSessionId(sessionId);
        // NormalizeImageId has rejected "*" and "?", so the search pattern below can only match
        // this exact ID followed by a dot and an extension.
        var normalizedImageId = NormalizeImageId(imageId);

        var imagesRootPath = GetImagesRootPath();

        // Find image with any supported extension
        var sessionDirectory = GetOwnerDirectory(imagesRootPath, normalizedSessionId);
        // A missing owner directory reports false, the same result as a missing file.
        if (!Directory.Exists(sessionDirectory))
        {
            return Task.FromResult(false);
        }

        // Search for any files matching the image ID
        var searchPattern = $"{normalizedImageId}.*";
        // "{id}.*" matches, for example, both "abc.png" and "abc.jpg" in the owner directory.
        var matchingFiles = Directory.GetFiles(sessionDirectory, searchPattern);
        if (matchingFiles.Length == 0)
        {
            return Task.FromResult(false);
        }

        // Every match is deleted, unlike ResolveImageReferenceAsync, which uses only the first
        // match.
        foreach (var file in matchingFiles)
        {
            File.Delete(file);
            _logger.LogInformation("Image deleted: {ImageId}, Path: {Path}", normalizedImageId, file);
        }

        // True only once the whole loop has finished; an exception from File.Delete propagates and
        // leaves any remaining matches in place.
        return Task.FromResult(true);
    }

    /// <inheritdoc />
    public async Task<ImageInfoDto?> GetImageInfoAsync(string sessionId, string imageId)
    {
        // Delegates to the string overload, which throws on invalid IDs; nullable fields are
        // mapped to empty strings or zero below.
        var resolved = await ResolveImageReferenceAsync(sessionId, imageId);
        if (resolved == null)
            return null;

        return new ImageInfoDto
        {
            ImageId = resolved.ImageId,
            SessionId = resolved.SessionId,
            FileName = resolved.FileName ?? string.Empty,
            FileSize = resolved.FileSize ?? 0,
            ContentType = resolved.ContentType ?? string.Empty,
            PreviewUrl = resolved.PreviewUrl ?? string.Empty,
            UploadedAt = resolved.UploadedAt
        };
    }

    /// <inheritdoc />
    public Task<List<ImageInfoDto>> GetSessionImagesAsync(string sessionId)
    {
        // Throws on a blank or path-like session ID rather than returning an empty list.
        var normalizedSessionId = NormalizeSessionId(sessionId);
        var imagesRootPath = GetImagesRootPath();

        var sessionDirectory = GetOwnerDirectory(imagesRootPath, normalizedSessionId);
        var images = new List<ImageInfoDto>();

        // A session that has never received an upload yields an empty list, not an error.
        if (!Directory.Exists(sessionDirectory))
        {
            return Task.FromResult(images);
        }

        // Get all image files excluding metadata files
        var imageFiles = Directory.GetFiles(sessionDirectory)
            .Where(file => !string.Equals(
                Path.GetFileName(file),
                DraftOwnerMetadataFileName,
                StringComparison.OrdinalIgnoreCase))
            .ToArray();
        // Every file except the marker is listed, whatever its extension; an unknown extension is
        // reported as application/octet-stream, and "x.png" becomes image ID "x".
        foreach (var imageFile in imageFiles)
        {
            var fileInfo = new FileInfo(imageFile);
            var imageId = Path.GetFileNameWithoutExtension(fileInfo.Name);

            images.Add(new ImageInfoDto
            {
                ImageId = imageId,
                SessionId = normalizedSessionId,
                FileName = fileInfo.Name,
                FileSize = fileInfo.Length,
                ContentType = GetContentType(fileInfo.Extension),
                PreviewUrl = BuildPreviewUrl(normalizedSessionId, imageId),
                UploadedAt = fileInfo.CreationTimeUtc
            });
        }

        return Task.FromResult(images);
    }

    /// <summary>
    /// Validates a message's image references against the target session and rewrites them so they
    /// all point into that session, copying draft images across when needed. The result keeps input
    /// order without nulls or duplicates.
    /// </summary>
    public async Task<List<SessionMessageImageRefDto>> NormalizeImageReferencesForSessionAsync(
        string targetSessionId,
        IReadOnlyList<SessionMessageImageRefDto>? imageRefs,
        Guid? currentUserId)
    {
        var normalizedTargetSessionId = NormalizeSessionId(targetSessionId);
        // Drafts can only be sources here; the target has to be a session or profile owner.
        if (IsDraftOwnerId(normalizedTargetSessionId))
        {
            throw new UserFriendlyException("Target session ID must not be a draft owner ID.", logLevel: LogLevel.Warning);
        }

        // Null or empty input yields a new empty list, never null.
        if (imageRefs == null || imageRefs.Count == 0)
        {
            return new List<SessionMessageImageRefDto>();
        }

        var normalizedRefs = new List<SessionMessageImageRefDto>(imageRefs.Count);
        // Duplicates are detected on "source/image" case-insensitively, so "draft-a/img1" and
        // "DRAFT-A/IMG1" count once, and only the first occurrence is kept.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var imageRef in imageRefs)
        {
            // Null entries are skipped silently, not rejected.
            if (imageRef == null)
            {
                continue;
            }

            var sourceSessionId = NormalizeSessionId(imageRef.SessionId);
            var normalizedImageId = NormalizeImageId(imageRef.ImageId);
            var uniqueKey = $"{sourceSessionId}/{normalizedImageId}";
            if (!seen.Add(uniqueKey))
            {
                continue;
            }

            // Draft sources are checked with allowMissing false, so a draft directory that does
            // not exist fails as NotFound and throws.
            if (IsDraftOwnerId(sourceSessionId))
            {
                var sourceDraftAccess = await GetDraftOwnerAccessStateAsync(sourceSessionId, currentUserId, allowMissing: false);
                if (sourceDraftAccess != DraftOwnerAccessState.Allowed)
                {
                    throw new UserFriendlyException(
                        $"Draft image '{normalizedImageId}' is not accessible.",
                        logLevel: LogLevel.Warning);
                }
            }
            else if (!string.Equals(sourceSessionId, normalizedTargetSessionId, StringComparison.OrdinalIgnoreCase))
            {
                // A source that is not a draft has to be the target session itself; references
                // into other sessions or profiles are rejected.
                throw new UserFriendlyException(
                    $"Image reference '{normalizedImageId}' must belong to the target session or the current draft.",
                    logLevel: LogLevel.Warning);
            }

            // Resolving the full reference also requires any supplied URL and content type to
            // match the file on disk.
            var preferredResolved = await ResolveImageReferenceAsync(imageRef);
            if (preferredResolved == null)
            {
                // Fallback for a reference that no longer resolves at its source: if an image with
                // the same ID already exists in the target session, that copy is used instead.
                var sameSessionResolved = await ResolveImageReferenceAsync(normalizedTargetSessionId, normalizedImageId);
                if (sameSessionResolved != null)
                {
                    normalizedRefs.Add(ToImageRef(sameSessionResolved));
                    continue;
                }

                throw new UserFriendlyException(
                    $"Image reference '{normalizedImageId}' is invalid.",
                    logLevel: LogLevel.Warning);
            }

            // Images already stored under the target session are reused without copying.
            if (string.Equals(
                    preferredResolved.SessionId,
                    normalizedTargetSessionId,
                    StringComparison.OrdinalIgnoreCase))
            {
                normalizedRefs.Add(ToImageRef(preferredResolved));
                continue;
            }

            // Draft images are copied, not moved, so the draft file remains; the returned
            // reference names the target session.
            var copiedResolved = await CopyImageToOwnerAsync(preferredResolved, normalizedTargetSessionId);
            normalizedRefs.Add(ToImageRef(copiedResolved));
        }

        return normalizedRefs;
    }

    /// <inheritdoc />
    public async Task<CalsaBex.DomainServices.Models.ManagedImageStorageOverview> GetAccessibleImageStorageOverviewAsync(
        Guid? currentUserId,
        CancellationToken cancellationToken = default)
    {
        // The whole image tree is scanned through QueryAccessibleImagesAsync, and every figure
        // below comes from that one list.
        var images = await QueryAccessibleImagesAsync(currentUserId, cancellationToken);
        // DraftImageCount relies on the "Draft" label set by ResolveOwnerType, and LastModifiedAt
        // is the newest LastWriteTimeUtc, or null when the list is empty, since Max on an empty
        // sequence would throw.
        return new CalsaBex.DomainServices.Models.ManagedImageStorageOverview
        {
            RootPath = GetImagesRootPath(),
            ImageCount = images.Count,
            DraftImageCount = images.Count(item =>
                string.Equals(item.OwnerType, "Draft", StringComparison.OrdinalIgnoreCase)),
            TotalSizeBytes = images.Sum(item => item.SizeBytes),
            LastModifiedAt = images.Count > 0
                ? images.Max(item => item.LastModifiedAt)
                : null
        };
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<CalsaBex.DomainServices.Models.ManagedImageDescriptor>> QueryAccessibleImagesAsync(
        Guid? currentUserId,
        CancellationToken cancellationToken = default)
    {
        var results = new List<CalsaBex.DomainServices.Models.ManagedImageDescriptor>();
        var imagesRootPath = GetImagesRootPath();

        // With no root directory yet, the result is an empty list.
        if (!Directory.Exists(imagesRootPath))
        {
            return results;
        }

        // Each immediate subdirectory is treated as an owner and its name as the owner ID; these
        // names come from disk and are not normalized.
        foreach (var ownerDirectory in Directory.EnumerateDirectories(imagesRootPath))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var ownerId = Path.GetFileName(ownerDirectory);
            // Owners the caller cannot access are skipped, including any directory whose name is
            // neither prefixed nor a GUID; each session directory costs one repository lookup.
            if (!await CanAccessOwnerAsync(ownerId, currentUserId))
            {
                continue;
            }

            var ownerType = ResolveOwnerType(ownerId);

            // Only files directly in the owner directory are listed; nested folders are not
            // searched.
            foreach (var filePath in Directory.EnumerateFiles(ownerDirectory))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var fileInfo = new FileInfo(filePath);
                // Drops the draft marker, files with unsupported extensions, and files removed
                // since enumeration.
                if (!IsManagedImageFile(fileInfo))
                {
                    continue;
                }

                results.Add(CreateManagedImageDescriptor(ownerId, ownerType, fileInfo));
            }
        }

        return results;
    }

    /// <inheritdoc />
    public async Task<CalsaBex.DomainServices.Models.ManagedImageDescriptor?> GetAccessibleImageDetailAsync(
        Guid? currentUserId,
        string ownerId,
        string imageId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var normalizedOwnerId = NormalizeSessionId(ownerId);
        var normalizedImageId = NormalizeImageId(imageId);
        // Access is checked before resolution, so an inaccessible owner and a missing image both
        // return null.
        if (!await CanAccessOwnerAsync(normalizedOwnerId, currentUserId))
        {
            return null;
        }

        var resolved = await ResolveImageReferenceAsync(normalizedOwnerId, normalizedImageId);
        // The file must still exist and its full path must lie under the images root before a
        // descriptor is built.
        if (resolved == null ||
            !File.Exists(resolved.StoragePath) ||
            !IsManagedFilePath(resolved.StoragePath))
        {
            return null;
        }

        var fileInfo = new FileInfo(resolved.StoragePath);
        return CreateManagedImageDescriptor(
            normalizedOwnerId,
            ResolveOwnerType(normalizedOwnerId),
            fileInfo);
    }

    /// <inheritdoc />
    public async Task<CalsaBex.DomainServices.Models.ManagedImageDeleteResult> DeleteManagedImageAsync(
        Guid? currentUserId,
        string ownerId,
        string imageId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var normalizedOwnerId = NormalizeSessionId(ownerId);
        var normalizedImageId = NormalizeImageId(imageId);
        // Callers without a user ID cannot delete draft or profile images through this method,
        // even where CanAccessOwnerAsync would let them view those images; session images still go
        // through the normal check.
        if (!currentUserId.HasValue && (IsDraftOwnerId(normalizedOwnerId) || IsProfileOwnerId(normalizedOwnerId)))
        {
            return new CalsaBex.DomainServices.Models.ManagedImageDeleteResult
            {
                OwnerId = normalizedOwnerId,
                ImageId = normalizedImageId,
                Success = false,
                Message = "Image is not accessible."
            };
        }

        // Access failures come back as an unsuccessful result rather than an exception, which lets
        // bulk deletion count them.
        if (!await CanAccessOwnerAsync(normalizedOwnerId, currentUserId))
        {
            return new CalsaBex.DomainServices.Models.ManagedImageDeleteResult
            {
                OwnerId = normalizedOwnerId,
                ImageId = normalizedImageId,
                Success = false,
                Message = "Image is not accessible."
            };
        }

        var resolved = await ResolveImageReferenceAsync(normalizedOwnerId, normalizedImageId);
        // Re-checks existence because the resolved file may have been removed after the wildcard
        // lookup.
        if (resolved == null || !File.Exists(resolved.StoragePath))
        {
            return new CalsaBex.DomainServices.Models.ManagedImageDeleteResult
            {
                OwnerId = normalizedOwnerId,
                ImageId = normalizedImageId,
                Success = false,
                Message = "The target image is unavailable."
            };
        }

        // Refuses any path whose full form resolves outside the configured root; the refusal is
        // logged and returned as not accessible.
        if (!IsManagedFilePath(resolved.StoragePath))
        {
            _logger.LogWarning(
                "Rejected managed image deletion because path escaped the configured root. Owner={OwnerId}, Image={ImageId}, Path={Path}",
                normalizedOwnerId,
                normalizedImageId,
                resolved.StoragePath);

            return new CalsaBex.DomainServices.Models.ManagedImageDeleteResult
            {
                OwnerId = normalizedOwnerId,
                ImageId = normalizedImageId,
                FileName = resolved.FileName ?? string.Empty,
                Success = false,
                Message = "Image is not accessible."
            };
        }

        // Exceptions from File.Delete are turned into an unsuccessful result carrying the
        // exception message, not rethrown.
        try
        {
            File.Delete(resolved.StoragePath);
            _logger.LogInformation(
                "Managed image deleted: {ImageId}, Owner: {OwnerId}, Path: {Path}",
                normalizedImageId,
                normalizedOwnerId,
                resolved.StoragePath);

            // DeletedAt records the UTC time at which the delete finished.
            return new CalsaBex.DomainServices.Models.ManagedImageDeleteResult
            {
                OwnerId = normalizedOwnerId,
                ImageId = normalizedImageId,
                FileName = resolved.FileName ?? string.Empty,
                Success = true,
                Message = "Image deleted successfully.",
                DeletedAt = DateTime.UtcNow
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed to delete managed image {ImageId} for owner {OwnerId}",
                normalizedImageId,
                normalizedOwnerId);
            return new CalsaBex.DomainServices.Models.ManagedImageDeleteResult
            {
                OwnerId = normalizedOwnerId,
                ImageId = normalizedImageId,
                FileName = resolved.FileName ?? string.Empty,
                Success = false,
                Message = ex.Message
            };
        }
    }

    /// <inheritdoc />
    public async Task<CalsaBex.DomainServices.Models.ManagedImageBulkDeleteResult> DeleteManagedImagesAsync(
        Guid? currentUserId,
        IReadOnlyList<CalsaBex.DomainServices.Models.ManagedImageDeleteTarget> targets,
        CancellationToken cancellationToken = default)
    {
        // A null list throws, but null items inside it are filtered out below.
        ArgumentNullException.ThrowIfNull(targets);

        // ToList runs eagerly, so an owner or image ID that fails normalization throws before any
        // file is deleted; duplicates are collapsed on "owner:image" case-insensitively.
        var normalizedTargets = targets
            .Where(target => target != null &&
                             !string.IsNullOrWhiteSpace(target.OwnerId) &&
                             !string.IsNullOrWhiteSpace(target.ImageId))
            .Select(target => new CalsaBex.DomainServices.Models.ManagedImageDeleteTarget
            {
                OwnerId = NormalizeSessionId(target.OwnerId),
                ImageId = NormalizeImageId(target.ImageId)
            })
            .DistinctBy(target => $"{target.OwnerId}:{target.ImageId}", StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Reached when every target was null, blank or a duplicate of an earlier one.
        if (normalizedTargets.Count == 0)
        {
            return new CalsaBex.DomainServices.Models.ManagedImageBulkDeleteResult
            {
                Message = "No accessible images matched the current filters."
            };
        }

        var deletedCount = 0;
        var failedCount = 0;

        // Deletions run one at a time with a fresh access check each; if cancellation is
        // requested, the deletions already done stay done.
        foreach (var target in normalizedTargets)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var result = await DeleteManagedImageAsync(
                currentUserId,
                target.OwnerId,
                target.ImageId,
                cancellationToken);

            // Every unsuccessful result counts as failed, whether it came from denied access, a
            // missing file or an IO error.
            if (result.Success)
            {
                deletedCount++;
            }
            else
            {
                failedCount++;
            }
        }

        // For example, 3 requested, 2 deleted and 1 failed gives "Deleted 2 of 3 image(s). 1
        // failed." with DeletedAt set; zero deletions leave DeletedAt null.
        return new CalsaBex.DomainServices.Models.ManagedImageBulkDeleteResult
        {
            RequestedCount = normalizedTargets.Count,
            DeletedCount = deletedCount,
            FailedCount = failedCount,
            Message = BuildBulkDeleteMessage(normalizedTargets.Count, deletedCount, failedCount),
            DeletedAt = deletedCount > 0 ? DateTime.UtcNow : null
        };
    }

    /// <inheritdoc />
    public async Task<ResolvedSessionImageDto?> ResolveImageReferenceAsync(SessionMessageImageRefDto imageRef)
    {
        ArgumentNullException.ThrowIfNull(imageRef);

        // Blank IDs are logged and return null here, whereas the string overload would throw for
        // them.
        if (string.IsNullOrWhiteSpace(imageRef.SessionId) || string.IsNullOrWhiteSpace(imageRef.ImageId))
        {
            _logger.LogWarning(
                "Image reference is missing required identifiers. Session={SessionId}, Image={ImageId}",
                imageRef.SessionId,
                imageRef.ImageId);
            return null;
        }

        // Invalid characters in the IDs still make the string overload throw.
        var resolved = await ResolveImageReferenceAsync(imageRef.SessionId, imageRef.ImageId);
        if (resolved == null)
        {
            return null;
        }

        // A supplied URL must match exactly, with case significant, the URL rebuilt from the
        // trimmed IDs; an empty URL skips this check.
        if (!string.IsNullOrWhiteSpace(imageRef.CalreroImageUrl) &&
            !string.Equals(imageRef.CalreroImageUrl, resolved.CalreroImageUrl, StringComparison.Ordinal))
        {
            _logger.LogWarning(
                "Rejected image reference because hagiimag URL does not match resolved file. Expected={Expected}, Actual={Actual}",
                resolved.CalreroImageUrl,
                imageRef.CalreroImageUrl);
            return null;
        }

        // Compared with the type derived from the extension, so "image/jpg" declared for a .jpg
        // file is rejected because the derived type is "image/jpeg".
        if (!string.IsNullOrWhiteSpace(imageRef.ContentType) &&
            !string.Equals(imageRef.ContentType, resolved.ContentType, StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogWarning(
                "Rejected image reference because content type does not match resolved file. Expected={Expected}, Actual={Actual}",
                resolved.ContentType,
                imageRef.ContentType);
            return null;
        }

        return resolved;
    }

    /// <inheritdoc />
    public Task<ResolvedSessionImageDto?> ResolveImageReferenceAsync(string sessionId, string imageId)
    {
        var normalizedSessionId = NormalizeSessionId(sessionId);
        var normalizedImageId = NormalizeImageId(imageId);
        var imagesRootPath = GetImagesRootPath();

        var sessionDirectory = GetOwnerDirectory(imagesRootPath, normalizedSessionId);
        // A missing owner directory gives null rather than an exception.
        if (!Directory.Exists(sessionDirectory))
        {
            return Task.FromResult<ResolvedSessionImageDto?>(null);
        }

        // The image ID has no wildcards or separators, so the pattern can only match files named
        // "{imageId}.{extension}".
        var matchingFiles = Directory.GetFiles(sessionDirectory, $"{normalizedImageId}.*");
        if (matchingFiles.Length == 0)
        {
            return Task.FromResult<ResolvedSessionImageDto?>(null);
        }

        // When several extensions share one ID, the file chosen depends on the order
        // Directory.GetFiles returns.
        var storagePath = matchingFiles[0];
        var fileInfo = new FileInfo(storagePath);
        // The content type is inferred from the extension alone; the file contents are not
        // inspected.
        var contentType = GetContentType(fileInfo.Extension);

        return Task.FromResult<ResolvedSessionImageDto?>(new ResolvedSessionImageDto
        {
            SessionId = normalizedSessionId,
            ImageId = normalizedImageId,
            CalreroImageUrl = BuildCalreroImageUrl(normalizedSessionId, normalizedImageId),
            PreviewUrl = BuildPreviewUrl(normalizedSessionId, normalizedImageId),
            FileName = fileInfo.Name,
            FileSize = fileInfo.Length,
            ContentType = contentType,
            StoragePath = storagePath,
            UploadedAt = fileInfo.CreationTimeUtc
        });
    }

    /// <inheritdoc />
    public (bool IsValid, string ErrorMessage) ValidateImage(string fileName, string contentType, long fileSize)
    {
        // Validate content type
        if (!SupportedContentTypes.Contains(contentType))
        {
            // The content type is checked first, so it is the error reported when both the type
            // and the extension are wrong.
            return (false,
                $"Unsupported image format: {contentType}. Supported formats: JPEG, PNG, WEBP, GIF, SVG");
        }

        // Validate file extension
        var extension = GetExtensionFromFileName(fileName);
        // The extension is derived as in the upload path, so a name without an extension becomes
        // ".jpg" and passes.
        if (!SupportedExtensions.Contains(extension))
        {
            return (false,
                $"Unsupported file extension: {extension}. Supported extensions: .jpg, .jpeg, .png, .webp, .gif, .svg");
        }

        // Size validation should only check if explicitly set
        if (fileSize > MaxFileSize)
        {
            // Integer division truncates: 11,000,000 bytes / 1024 / 1024 = 10, so the message
            // reads "10MB" while the size is still over the limit.
            return (false,
                $"File size exceeds limit: {fileSize / 1024 / 1024}MB. Maximum allowed: 10MB");
        }

        // The error message is empty on success.
        return (true, string.Empty);
    }

    /// <summary>
    /// Gets the images root path from configuration or defaults to the active save data folder
    /// </summary>
    private string GetImagesRootPath()
    {
        // When RuntimePathResolver.MatchesDefaultPath reports the configured DirectoryPath as
        // matching one of the two default relative paths, the root is placed under the active
        // save's data root instead.
        if (RuntimePathResolver.MatchesDefaultPath(
                _configuration["ImagesStorage:DirectoryPath"],
                "./data/images",
                "./saves/save0/data/images"))
        {
            var configuredHome = RuntimePathsOptions.ResolveConfiguredHome(_configuration);
            var dataDir = _configuration["DataDir"];
            var activeDataRoot = RuntimePathResolver.ResolveActiveSaveDataRoot(
                configuredHome,
                dataDir,
                null);

            // Images live in an "images" folder directly under the resolved data root.
            return Path.Combine(activeDataRoot, "images");
        }

        // Otherwise the bound options supply the path, and a blank value falls back to the default
        // relative path.
        var directoryPath = _imagesStorageOptions.Value.DirectoryPath;
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            directoryPath = "./data/images";
        }

        if (!Path.IsPathRooted(directoryPath))
        {
            // Relative paths are resolved against the process's current directory, so the root
            // moves if the working directory changes.
            return Path.GetFullPath(directoryPath, Directory.GetCurrentDirectory());
        }

        return directoryPath;
    }

    private static string BuildBulkDeleteMessage(int requestedCount, int deletedCount, int failedCount)
    {
        // Kept for direct callers; DeleteManagedImagesAsync returns early before asking for a
        // message with zero requests.
        if (requestedCount == 0)
        {
            return "No accessible images matched the current filters.";
        }

        if (failedCount == 0)
        {
            return $"Deleted {deletedCount} image(s).";
        }

        return $"Deleted {deletedCount} of {requestedCount} image(s). {failedCount} failed.";
    }

    private static string NormalizeSessionId(string sessionId)
    {
        // Blank IDs fail here with their own message before the path-segment checks run.
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            throw new UserFriendlyException("Session ID is required", logLevel: LogLevel.Warning);
        }

        return NormalizePathSegment(sessionId, "Session ID");
    }

    private static string NormalizeImageId(string imageId)
    {
        if (string.IsNullOrWhiteSpace(imageId))
        {
            throw new UserFriendlyException("Image ID is required", logLevel: LogLevel.Warning);
        }

        var normalized = NormalizePathSegment(imageId, "Image ID");
        // Wildcards are rejected because the ID becomes a Directory.GetFiles search pattern, where
        // "*" or "?" would match other images.
        if (normalized.IndexOfAny(new[] { '*', '?' }) >= 0)
        {
            throw new UserFriendlyException("Image ID is invalid.", logLevel: LogLevel.Warning);
        }

        return normalized;
    }

    private static string BuildCalreroImageUrl(string sessionId, string imageId)
    {
        return $"hagiimag://{sessionId}/{imageId}";
    }

    private static string BuildPreviewUrl(string sessionId, string imageId)
    {
        // Escaped so that characters such as spaces survive in the route; "a b" becomes "a%20b".
        var escapedSessionId = Uri.EscapeDataString(sessionId);
        var escapedImageId = Uri.EscapeDataString(imageId);
        return $"/api/Images/{escapedSessionId}/{escapedImageId}/content";
    }

    private static string GenerateImageId()
    {
        // Timestamp to the second plus 8 hex characters from a new GUID, 24 characters in all; two
        // uploads in the same second differ only in the random suffix.
        var timestamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
        var randomSuffix = Guid.NewGuid().ToString("N").Substring(0, 8);
        return $"{timestamp}-{randomSuffix}";
    }

    private static string GetExtensionFromFileName(string fileName)
    {
        // Only the last dot segment counts and it is lowercased: "a.b.PNG" gives ".png".
        var extension = Path.GetExtension(fileName);
        if (!string.IsNullOrEmpty(extension))
        {
            return extension.ToLowerInvariant();
        }

        // Fallback to .jpg if no extension found
        return ".jpg";
    }

    private static string GetContentType(string extension)
    {
        // Unrecognized extensions map to application/octet-stream.
        return extension.ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".webp" => "image/webp",
            ".gif" => "image/gif",
            ".svg" => "image/svg+xml",
            _ => "application/octet-stream"
        };
    }

    private static string GetOwnerDirectory(string imagesRootPath, string ownerId)
    {
        // No checks of its own; callers must pass IDs that were already normalized.
        return Path.Combine(imagesRootPath, ownerId);
    }

    private async Task<bool> CanAccessOwnerAsync(string ownerId, Guid? currentUserId)
    {
        // Draft checks use allowMissing false, so a draft directory that does not exist is not
        // accessible.
        if (IsDraftOwnerId(ownerId))
        {
            return await GetDraftOwnerAccessStateAsync(ownerId, currentUserId, allowMissing: false)
                   == DraftOwnerAccessState.Allowed;
        }

        if (IsProfileOwnerId(ownerId))
        {
            return await CanAccessProfileOwnerAsync(ownerId, currentUserId);
        }

        // Owners without a draft or profile prefix must parse as a session GUID, or access is
        // denied.
        if (!Guid.TryParse(ownerId, out var sessionGuid))
        {
            return false;
        }

        // The GUID is wrapped as a SessionId for the repository lookup, and an unknown session
        // denies access.
        var session = await _sessionRepository.FindAsync(SessionId.New(sessionGuid));
        if (session == null)
        {
            return false;
        }

        // A session without a creator, or a caller without a user ID, is allowed.
        if (!session.CreatorId.HasValue || !currentUserId.HasValue)
        {
            return true;
        }

        return session.CreatorId.Value == currentUserId.Value;
    }

    private ManagedImageDescriptor CreateManagedImageDescriptor(string ownerId, string ownerType, FileInfo fileInfo)
    {
        // LastModifiedAt uses LastWriteTimeUtc, whereas the other DTOs report CreationTimeUtc;
        // CanDelete is set to true here although DeleteManagedImageAsync can still refuse the
        // delete.
        var imageId = Path.GetFileNameWithoutExtension(fileInfo.Name);
        return new ManagedImageDescriptor
        {
            OwnerId = ownerId,
            OwnerType = ownerType,
            ImageId = imageId,
            FileName = fileInfo.Name,
            FilePath = fileInfo.FullName,
            SizeBytes = fileInfo.Length,
            MimeType = GetContentType(fileInfo.Extension),
            LastModifiedAt = fileInfo.LastWriteTimeUtc,
            PreviewUrl = BuildPreviewUrl(ownerId, imageId),
            ManagementStatus = "Ready",
            CanDelete = true
        };
    }

    private bool IsManagedFilePath(string filePath)
    {
        // The trailing separator is trimmed, then one is appended for the prefix test, so with
        // root "/data/images" the path "/data/images2/x.png" is rejected.
        var imagesRootPath = Path.TrimEndingDirectorySeparator(GetImagesRootPath());
        var resolvedPath = Path.GetFullPath(filePath);
        return resolvedPath.StartsWith(
                   imagesRootPath + Path.DirectorySeparatorChar,
                   StringComparison.OrdinalIgnoreCase) ||
               string.Equals(resolvedPath, imagesRootPath, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsManagedImageFile(FileInfo fileInfo)
    {
        // Guards against a file removed between directory enumeration and this check.
        if (!fileInfo.Exists)
        {
            return false;
        }

        if (string.Equals(fileInfo.Name, DraftOwnerMetadataFileName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // FileInfo.Extension includes the dot and the set ignores case, so "X.PNG" qualifies.
        return SupportedExtensions.Contains(fileInfo.Extension);
    }

    private static string ResolveOwnerType(string ownerId)
    {
        // Unlike IsDraftOwnerId, this does not trim; it receives directory names or IDs that were
        // already normalized.
        if (string.IsNullOrWhiteSpace(ownerId))
        {
            return "Unknown";
        }

        if (ownerId.StartsWith("draft-", StringComparison.OrdinalIgnoreCase))
        {
            return "Draft";
        }

        if (ownerId.StartsWith("profile-", StringComparison.OrdinalIgnoreCase))
        {
            return "Profile";
        }

        return "Session";
    }

    private static string NormalizePathSegment(string value, string parameterName)
    {
        // Rejects any "..", including inside a name such as "a..b". On Unix both separator
        // properties are '/', so a backslash is allowed there.
        var normalized = value.Trim();
        var hasInvalidCharacters =
            normalized.Contains(Path.DirectorySeparatorChar) ||
            normalized.Contains(Path.AltDirectorySeparatorChar) ||
            normalized.Contains("..", StringComparison.Ordinal);

        if (hasInvalidCharacters)
        {
            throw new UserFriendlyException($"{parameterName} is invalid.", logLevel: LogLevel.Warning);
        }

        return normalized;
    }

    private string GetDraftOwnerMetadataPath(string ownerId)
    {
        // Resolves to "{root}/{ownerId}/.draft-owner"; the ownerId must already be normalized.
        var imagesRootPath = GetImagesRootPath();
        var ownerDirectory = GetOwnerDirectory(imagesRootPath, ownerId);
        return Path.Combine(ownerDirectory, DraftOwnerMetadataFileName);
    }

    private async Task EnsureDraftOwnerMetadataAsync(string ownerId, Guid? currentUserId, bool allowExistingMismatch)
    {
        // Non-draft owners get no marker.
        if (!IsDraftOwnerId(ownerId))
        {
            return;
        }

        var ownerDirectory = GetOwnerDirectory(GetImagesRootPath(), ownerId);
        // Created here too, so the method also works when called before the upload path creates
        // the directory.
        Directory.CreateDirectory(ownerDirectory);

        var markerPath = Path.Combine(ownerDirectory, DraftOwnerMetadataFileName);
        // Guid.ToString() gives the "D" format that GetDraftOwnerAccessStateAsync compares
        // against.
        var nextOwnerMarker = currentUserId?.ToString() ?? AnonymousDraftOwnerMarker;
        // The first writer claims the draft, whether that is a user or an anonymous caller.
        if (!File.Exists(markerPath))
        {
            await File.WriteAllTextAsync(markerPath, nextOwnerMarker);
            return;
        }

        var existingOwnerMarker = (await File.ReadAllTextAsync(markerPath)).Trim();
        // An empty or whitespace marker is overwritten, so the current caller claims the draft.
        if (string.IsNullOrWhiteSpace(existingOwnerMarker))
        {
            await File.WriteAllTextAsync(markerPath, nextOwnerMarker);
            return;
        }

        // An anonymous caller never overwrites a user's claim, and an anonymous marker stays
        // anonymous even when a signed-in user uploads.
        if (!currentUserId.HasValue ||
            string.Equals(existingOwnerMarker, AnonymousDraftOwnerMarker, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // A marker naming another user throws unless the caller passed allowExistingMismatch.
        if (!allowExistingMismatch &&
            !string.Equals(existingOwnerMarker, nextOwnerMarker, StringComparison.OrdinalIgnoreCase))
        {
            throw new UserFriendlyException(
                "Draft image owner does not belong to the current user.",
                logLevel: LogLevel.Warning);
        }
    }

    private async Task<ResolvedSessionImageDto> CopyImageToOwnerAsync(
        ResolvedSessionImageDto source,
        string targetOwnerId)
    {
        // The source extension is kept so that the "{id}.*" lookups find the copy.
        var extension = Path.GetExtension(source.StoragePath);
        // The caller passes an ID that is already normalized, so no further checks happen here.
        var normalizedTargetOwnerId = targetOwnerId;
        var targetDirectory = GetOwnerDirectory(GetImagesRootPath(), normalizedTargetOwnerId);
        Directory.CreateDirectory(targetDirectory);

        var targetPath = Path.Combine(targetDirectory, source.ImageId + extension);
        // An existing target file is not overwritten, so normalizing the same draft reference
        // again reuses the first copy.
        if (!File.Exists(targetPath))
        {
            // FileShare.Read lets other readers open the source during the copy.
            await using var sourceStream = new FileStream(
                source.StoragePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read);
            await using var targetStream = new FileStream(
                targetPath,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None);
            await sourceStream.CopyToAsync(targetStream);
        }

        // Both streams are disposed at the end of the if block, so the length read here is final.
        var fileInfo = new FileInfo(targetPath);
        return new ResolvedSessionImageDto
        {
            SessionId = normalizedTargetOwnerId,
            ImageId = source.ImageId,
            CalreroImageUrl = BuildCalreroImageUrl(normalizedTargetOwnerId, source.ImageId),
            PreviewUrl = BuildPreviewUrl(normalizedTargetOwnerId, source.ImageId),
            FileName = fileInfo.Name,
            FileSize = fileInfo.Length,
            ContentType = GetContentType(fileInfo.Extension),
            StoragePath = targetPath,
            UploadedAt = fileInfo.CreationTimeUtc
        };
    }

    private static SessionMessageImageRefDto ToImageRef(ResolvedSessionImageDto resolved)
    {
        // StoragePath and UploadedAt are dropped, so the returned reference carries no disk
        // location.
        return new SessionMessageImageRefDto
        {
            SessionId = resolved.SessionId,
            ImageId = resolved.ImageId,
            CalreroImageUrl = resolved.CalreroImageUrl,
            PreviewUrl = resolved.PreviewUrl,
            FileName = resolved.FileName,
            ContentType = resolved.ContentType,
            FileSize = resolved.FileSize
        };
    }
}
