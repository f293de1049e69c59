/*
 * Serializable shapes for managing message-database files: a directory overview, a query request,
 * per-file summary and detail records, and validation and delete results. Each per-file type
 * carries both ShardKey and FileName, the pair that appears in every request and result here. The
 * Orleans generator serializes each class by its numbered Id attributes, so those numbers must not
 * be reused or renumbered. Strings default to empty and timestamps to null.
 */
using System;
namespace CalsaBex.Application.Contracts.Dto.DataManagement;

[GenerateSerializer]
public class MessageDatabaseOverviewDto
{
    [Id(0)] public string ActiveSaveId { get; set; } = string.Empty;
    [Id(1)] public string SavesRootPath { get; set; } = string.Empty;
    [Id(2)] public string SystemDataRootPath { get; set; } = string.Empty;
    [Id(3)] public string ActiveSaveDataRootPath { get; set; } = string.Empty;
    [Id(4)] public string DirectoryPath { get; set; } = string.Empty;
    [Id(5)] public int FileCount { get; set; }
    [Id(6)] public long TotalSizeBytes { get; set; }
    [Id(7)] public string FormattedTotalSize { get; set; } = string.Empty;
    /// <summary>
    /// InvalidFileCount is reported beside FileCount; the overview gives no per-file breakdown.
    /// </summary>
    [Id(8)] public int InvalidFileCount { get; set; }
    [Id(9)] public DateTime? LastModifiedAt { get; set; }
}

[GenerateSerializer]
public class MessageDatabaseFileValidationResultDto
{
    [Id(0)] public string ShardKey { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public bool Success { get; set; }
    /// <summary>
    /// ValidationStatus is a plain string, not an enum, so every producer and consumer must agree
    /// on its spellings; the same field appears in the summary, detail and query types.
    /// </summary>
    [Id(3)] public string ValidationStatus { get; set; } = string.Empty;
    [Id(4)] public string Message { get; set; } = string.Empty;
    [Id(5)] public DateTime? ValidatedAt { get; set; }
}

[GenerateSerializer]
public class MessageDatabaseFileSummaryDto
{
    [Id(0)] public string ShardKey { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public long SizeBytes { get; set; }
    [Id(3)] public string FormattedSize { get; set; } = string.Empty;
    [Id(4)] public DateTime? LastModifiedAt { get; set; }
    [Id(5)] public string ValidationStatus { get; set; } = string.Empty;
    [Id(6)] public string ValidationMessage { get; set; } = string.Empty;
    [Id(7)] public bool CanValidate { get; set; }
    [Id(8)] public bool CanDelete { get; set; }
}

[GenerateSerializer]
public class MessageDatabaseFileQueryRequestDto
{
    /// <summary>
    /// Filters default to empty strings rather than null, so a check for an unset filter has to
    /// test for empty, not only null.
    /// </summary>
    [Id(0)] public string ShardKey { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public string ValidationStatus { get; set; } = string.Empty;
    [Id(3)] public int SkipCount { get; set; }
    [Id(4)] public int MaxResultCount { get; set; }
}

[GenerateSerializer]
public class MessageDatabaseFileDetailDto
{
    /// <summary>
    /// Detail repeats every summary field under its own Id numbers instead of inheriting, and adds
    /// FilePath and LastValidatedAt, so a field added to the summary has to be added here too if
    /// detail should show it.
    /// </summary>
    [Id(0)] public string ShardKey { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public string FilePath { get; set; } = string.Empty;
    [Id(3)] public long SizeBytes { get; set; }
    [Id(4)] public string FormattedSize { get; set; } = string.Empty;
    [Id(5)] public DateTime? LastModifiedAt { get; set; }
    [Id(6)] public string ValidationStatus { get; set; } = string.Empty;
    [Id(7)] public string ValidationMessage { get; set; } = string.Empty;
    [Id(8)] public bool CanValidate { get; set; }
    [Id(9)] public bool CanDelete { get; set; }
    [Id(10)] public DateTime? LastValidatedAt { get; set; }
}

[GenerateSerializer]
public class MessageDatabaseFileDeleteResultDto
{
    [Id(0)] public string ShardKey { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public bool Success { get; set; }
    [Id(3)] public string Message { get; set; } = string.Empty;
    /// <summary>
    /// DeletedAt is nullable, so a result can be built with no deletion time.
    /// </summary>
    [Id(4)] public DateTime? DeletedAt { get; set; }
}
