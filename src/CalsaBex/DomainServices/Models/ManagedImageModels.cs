/*
 * Models for managed image files: per-image descriptors, an aggregate storage overview, delete
 * targets, and single and bulk delete results. An image is addressed by the pair OwnerId and
 * ImageId, which both the delete target and the single delete result carry.
 */
namespace CalsaBex.DomainServices.Models;

public class ManagedImageDeleteTarget
{
    public string OwnerId { get; set; } = string.Empty;

    public string ImageId { get; set; } = string.Empty;
}

public class ManagedImageDescriptor
{
    public string OwnerId { get; set; } = string.Empty;

    public string OwnerType { get; set; } = string.Empty;

    public string ImageId { get; set; } = string.Empty;

    public string FileName { get; set; } = string.Empty;

    public string FilePath { get; set; } = string.Empty;

    public string MimeType { get; set; } = string.Empty;

    public long SizeBytes { get; set; }

    public DateTime LastModifiedAt { get; set; }

    public bool CanDelete { get; set; }

    public string PreviewUrl { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to "Ready" when the producer does not set it.
    /// </summary>
    public string ManagementStatus { get; set; } = "Ready";
}

public class ManagedImageStorageOverview
{
    public string RootPath { get; set; } = string.Empty;

    public int ImageCount { get; set; }

    public int DraftImageCount { get; set; }

    public long TotalSizeBytes { get; set; }

    /// <summary>
    /// Nullable here, unlike the descriptor's LastModifiedAt, so an overview can leave it unset.
    /// </summary>
    public DateTime? LastModifiedAt { get; set; }
}

public class ManagedImageDeleteResult
{
    public bool Success { get; set; }

    public string OwnerId { get; set; } = string.Empty;

    public string ImageId { get; set; } = string.Empty;

    public string FileName { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public DateTime? DeletedAt { get; set; }
}

/// <summary>
/// Reports only counts, with no per-item results. RequestedCount, DeletedCount and FailedCount are
/// independent fields that the producer fills.
/// </summary>
public class ManagedImageBulkDeleteResult
{
    public int RequestedCount { get; set; }

    public int DeletedCount { get; set; }

    public int FailedCount { get; set; }

    public string Message { get; set; } = string.Empty;

    public DateTime? DeletedAt { get; set; }
}
