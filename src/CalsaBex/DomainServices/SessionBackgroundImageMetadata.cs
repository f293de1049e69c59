/*
 * Shape of the JSON sidecar stored beside each background image. Its properties are init-only, so
 * the service builds normalized copies instead of changing a read instance.
 */
namespace CalsaBex.DomainServices;

public sealed class SessionBackgroundImageMetadata
{
    public string ImageId { get; init; } = string.Empty;

    public string UserId { get; init; } = string.Empty;

    public string OriginalFileName { get; init; } = string.Empty;

    public string ContentType { get; init; } = "application/octet-stream";

    public long FileSize { get; init; }

    public int Width { get; init; }

    public int Height { get; init; }

    public string ThumbnailPath { get; init; } = string.Empty;

    public string StoragePath { get; init; } = string.Empty;

    public DateTime CreatedAt { get; init; } = DateTime.UtcNow;
}
