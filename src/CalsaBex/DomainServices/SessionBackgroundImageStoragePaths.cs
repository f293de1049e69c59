namespace CalsaBex.DomainServices;

/// <summary>
/// Where one background image of one user lives: the relative forms are stored in metadata, the
/// physical forms are for file access.
/// </summary>
public sealed record SessionBackgroundImageStoragePaths(
    string UserId,
    string BackgroundRootDirectory,
    string UserDirectory,
    string StorageRelativePath,
    string ThumbnailRelativePath,
    string MetadataRelativePath,
    string StoragePhysicalPath,
    string ThumbnailPhysicalPath,
    string MetadataPhysicalPath);
