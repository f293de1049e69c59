/*
 * Serializable shapes for an image-storage view: a query request, a storage overview, per-file
 * summary and detail records, and single and bulk delete results. Each class is marked for the
 * Orleans code generator, and the Id numbers identify fields on the wire, so they must stay fixed
 * and a new field needs an unused number. String members start as empty strings, except the
 * optional filters in the query request. Timestamps are nullable, so an unset time stays null
 * instead of DateTime.MinValue.
 */
using System;
namespace CalsaBex.Application.Contracts.Dto.DataManagement;

[GenerateSerializer]
public class ImageStorageFileQueryRequestDto
{
    [Id(0)] public int SkipCount { get; set; }
    [Id(1)] public int MaxResultCount { get; set; }
    /// <summary>
    /// The three filters are nullable and start as null, unlike the empty-string filters in the
    /// message-database query, so code reading them must handle null.
    /// </summary>
    [Id(2)] public string? OwnerKey { get; set; }
    [Id(3)] public string? FileName { get; set; }
    [Id(4)] public string? ManagementStatus { get; set; }
}

[GenerateSerializer]
public class ImageStorageOverviewDto
{
    [Id(0)] public string ActiveSaveId { get; set; } = string.Empty;
    [Id(1)] public string SavesRootPath { get; set; } = string.Empty;
    [Id(2)] public string SystemDataRootPath { get; set; } = string.Empty;
    [Id(3)] public string ActiveSaveDataRootPath { get; set; } = string.Empty;
    [Id(4)] public string RootPath { get; set; } = string.Empty;
    /// <summary>
    /// ImageCount and DraftImageCount are separate ints, while TotalSizeBytes is a long so totals
    /// beyond about 2 GiB still fit.
    /// </summary>
    [Id(5)] public int ImageCount { get; set; }
    [Id(6)] public int DraftImageCount { get; set; }
    [Id(7)] public long TotalSizeBytes { get; set; }
    [Id(8)] public string FormattedTotalSize { get; set; } = string.Empty;
    [Id(9)] public DateTime? LastModifiedAt { get; set; }
}

[GenerateSerializer]
public class ImageStorageFileSummaryDto
{
    [Id(0)] public string OwnerId { get; set; } = string.Empty;
    [Id(1)] public string OwnerType { get; set; } = string.Empty;
    [Id(2)] public string ImageId { get; set; } = string.Empty;
    [Id(3)] public string FileName { get; set; } = string.Empty;
    [Id(4)] public long SizeBytes { get; set; }
    [Id(5)] public string FormattedSize { get; set; } = string.Empty;
    [Id(6)] public string MimeType { get; set; } = string.Empty;
    [Id(7)] public DateTime? LastModifiedAt { get; set; }
    [Id(8)] public string PreviewUrl { get; set; } = string.Empty;
    [Id(9)] public string ManagementStatus { get; set; } = string.Empty;
    [Id(10)] public bool CanDelete { get; set; }
}

[GenerateSerializer]
public class ImageStorageFileDetailDto : ImageStorageFileSummaryDto
{
    /// <summary>
    /// Inherits every summary field; Orleans scopes Id numbers to each level of a type hierarchy,
    /// so Id(0) here does not collide with the base class's Id(0).
    /// </summary>
    [Id(0)] public string FilePath { get; set; } = string.Empty;
}

[GenerateSerializer]
public class ImageStorageDeleteResultDto
{
    [Id(0)] public string OwnerId { get; set; } = string.Empty;
    [Id(1)] public string ImageId { get; set; } = string.Empty;
    [Id(2)] public string FileName { get; set; } = string.Empty;
    [Id(3)] public bool Success { get; set; }
    [Id(4)] public string Message { get; set; } = string.Empty;
    [Id(5)] public DateTime? DeletedAt { get; set; }
}

[GenerateSerializer]
public class ImageStorageBulkDeleteResultDto
{
    /// <summary>
    /// Only totals are carried, with no per-item list, unlike the single-file result above, which
    /// names the owner, image and file.
    /// </summary>
    [Id(0)] public int RequestedCount { get; set; }
    [Id(1)] public int DeletedCount { get; set; }
    [Id(2)] public int FailedCount { get; set; }
    [Id(3)] public string Message { get; set; } = string.Empty;
    [Id(4)] public DateTime? DeletedAt { get; set; }
}
