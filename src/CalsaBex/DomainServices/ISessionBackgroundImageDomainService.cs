using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace CalsaBex.DomainServices;

/// <summary>
/// Domain service contract for user-scoped session background image persistence rules.
/// </summary>
public interface ISessionBackgroundImageDomainService : IDomainService, ITransientDependency
{
    /// <summary>
    /// Gets the maximum active image count allowed per user.
    /// </summary>
    int MaxImagesPerUser { get; }

    /// <summary>
    /// Validates whether the supplied user can add another background image.
    /// </summary>
    Task ValidateUploadAllowedAsync(string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts active background images for a user.
    /// </summary>
    Task<int> GetUserImageCountAsync(string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves GUID-based storage paths for a user/image pair.
    /// </summary>
    SessionBackgroundImageStoragePaths ResolveStoragePaths(string userId, string imageId, string extension);

    /// <summary>
    /// Normalizes a user id to the canonical lowercase GUID string.
    /// </summary>
    string NormalizeUserId(string? userId);

    /// <summary>
    /// Converts a relative image path to an absolute application-owned file path.
    /// </summary>
    string ResolvePhysicalPath(string relativePath);

    /// <summary>
    /// Persists one background image metadata record.
    /// </summary>
    Task SaveMetadataAsync(SessionBackgroundImageMetadata metadata, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists images owned by the current user.
    /// </summary>
    Task<IReadOnlyList<SessionBackgroundImageMetadata>> ListOwnedImagesAsync(
        string userId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds one active image owned by the current user.
    /// </summary>
    Task<SessionBackgroundImageMetadata?> FindOwnedImageAsync(
        string userId,
        string imageId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Soft deletes one image owned by the current user and removes its files on a best-effort basis.
    /// </summary>
    Task DeleteAsync(string userId, string imageId, CancellationToken cancellationToken = default);
}

/// <summary>
/// Stable error codes for session background image failures.
/// </summary>
public static class SessionBackgroundImageErrorCodes
{
    /// <summary>
    /// These codes are stable identifiers that clients match on, so renaming or changing any value
    /// breaks callers that depend on it.
    /// </summary>
    public const string InvalidFileType = "PCode.SessionBackgroundImage.InvalidFileType";
    public const string FileTooLarge = "PCode.SessionBackgroundImage.FileTooLarge";
    /// <summary>
    /// Raised when a user already holds MaxImagesPerUser active images.
    /// </summary>
    public const string QuotaExceeded = "PCode.SessionBackgroundImage.QuotaExceeded";
    public const string NotOwner = "PCode.SessionBackgroundImage.NotOwner";
    /// <summary>
    /// Used both for missing images and for images that are soft deleted, because lookups only
    /// return active images.
    /// </summary>
    public const string NotFound = "PCode.SessionBackgroundImage.NotFound";
    /// <summary>
    /// Kept apart from ProcessingFailed so a missing AVIF codec can be told apart from a failed
    /// conversion.
    /// </summary>
    public const string AvifUnavailable = "PCode.SessionBackgroundImage.AvifUnavailable";
    public const string ProcessingFailed = "PCode.SessionBackgroundImage.ProcessingFailed";
}
