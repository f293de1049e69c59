/*
 * Reports on the configured message database directory without changing any file: a directory
 * overview, a filtered and paged file list, and one file's details. Each path starts from
 * GetManagedFiles, which lists top-level `.db` files. ToSummary turns each file into a summary
 * DTO, and GetQuickStatus sets its status from the name and file metadata alone. Files are opened
 * only when a list request filters on Healthy or ValidationFailed; each file then goes through
 * ToSummaryWithValidationAsync, which runs SQLite's integrity check.
 */
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.Application.Services;
using CalsaBex.MessageStorage.Options;
using System.Data.Common;
using Volo.Abp.Application.Dtos;

namespace CalsaBex.MessageStorage.Repositories;

[AutoConstructor]
public partial class MessageDatabaseFileQueryService : IMessageDatabaseFileQueryService
{
    /// <summary>
    /// Applied to the file name without extension, so only files like 0a.db count as managed
    /// shards; any other .db file is still listed, with status InvalidName.
    /// </summary>
    private static readonly Regex ShardFileNameRegex = new("^[0-9a-f]{2}$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private readonly ILogger<MessageDatabaseFileQueryService> _logger;
    private readonly MessageStorageOptions _options;

    public MessageDatabaseFileQueryService(
        IOptions<MessageStorageOptions> options,
        ILogger<MessageDatabaseFileQueryService> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    public Task<MessageDatabaseOverviewDto> GetOverviewAsync(CancellationToken cancellationToken = default)
    {
        // The list is built once so that count, sum and max see the same snapshot; an empty or
        // missing directory gives zero counts and a null LastModifiedAt.
        var files = GetManagedFiles().ToList();
        DateTime? lastModifiedAt = files.Count == 0
            ? null
            : files.Max(x => x.LastWriteTimeUtc);

        // Counts empty and misnamed files only; no file is opened here, so a corrupt but non-empty
        // shard is not counted.
        var invalidFileCount = files.Count(IsInvalidQuickStatus);

        return Task.FromResult(new MessageDatabaseOverviewDto
        {
            DirectoryPath = _options.DirectoryPath,
            FileCount = files.Count,
            TotalSizeBytes = files.Sum(x => x.Length),
            FormattedTotalSize = FormatBytes(files.Sum(x => x.Length)),
            InvalidFileCount = invalidFileCount,
            LastModifiedAt = lastModifiedAt
        });
    }

    public async Task<PagedResultDto<MessageDatabaseFileSummaryDto>> GetFilesAsync(
        MessageDatabaseFileQueryRequestDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        var normalizedShardKey = Normalize(input.ShardKey);
        var normalizedFileName = Normalize(input.FileName);
        var normalizedStatus = Normalize(input.ValidationStatus);
        // Healthy and ValidationFailed exist only after an integrity check, so filtering on them
        // forces every file to be opened. This is costly with many shards. The status match
        // ignores case.
        var requiresDeepValidation = string.Equals(normalizedStatus, "Healthy", StringComparison.OrdinalIgnoreCase)
            || string.Equals(normalizedStatus, "ValidationFailed", StringComparison.OrdinalIgnoreCase);

        var summaries = new List<MessageDatabaseFileSummaryDto>();
        // Files are handled one at a time, and each integrity check finishes before the next file
        // is opened.
        foreach (var file in GetManagedFiles())
        {
            summaries.Add(requiresDeepValidation
                ? await ToSummaryWithValidationAsync(file, cancellationToken)
                : ToSummary(file));
        }
        // Filters run on the built summaries, so a status filter of Ready matches unopened files.
        // Shard key and status must match whole values ignoring case, while the file name filter
        // matches any substring. Results sort newest first, with ties ordered by file name.
        summaries = summaries
            .Where(x => string.IsNullOrWhiteSpace(normalizedShardKey) || x.ShardKey.Equals(normalizedShardKey, StringComparison.OrdinalIgnoreCase))
            .Where(x => string.IsNullOrWhiteSpace(normalizedFileName) || x.FileName.Contains(normalizedFileName, StringComparison.OrdinalIgnoreCase))
            .Where(x => string.IsNullOrWhiteSpace(normalizedStatus) || x.ValidationStatus.Equals(normalizedStatus, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(x => x.LastModifiedAt)
            .ThenBy(x => x.FileName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // A negative skip clamps to 0 and a non-positive page size falls back to 20. Example: 45
        // matches with SkipCount 40 and MaxResultCount 0 give 5 items and a total of 45, because
        // the count is taken before paging.
        var skipCount = Math.Max(input.SkipCount, 0);
        var maxResultCount = input.MaxResultCount <= 0 ? 20 : input.MaxResultCount;
        var pagedItems = summaries
            .Skip(skipCount)
            .Take(maxResultCount)
            .ToList();

        return new PagedResultDto<MessageDatabaseFileSummaryDto>(summaries.Count, pagedItems);
    }

    public Task<MessageDatabaseFileDetailDto?> GetFileDetailAsync(
        string shardKey,
        CancellationToken cancellationToken = default)
    {
        // Any .db file whose name matches ignoring case is found, even one that fails the shard
        // pattern; its detail then shows InvalidName.
        var file = FindManagedFile(shardKey);
        if (file is null)
        {
            return Task.FromResult<MessageDatabaseFileDetailDto?>(null);
        }

        // Details use the quick status only, so no integrity check runs and LastValidatedAt stays
        // null.
        var summary = ToSummary(file);
        return Task.FromResult<MessageDatabaseFileDetailDto?>(new MessageDatabaseFileDetailDto
        {
            ShardKey = summary.ShardKey,
            FileName = summary.FileName,
            FilePath = file.FullName,
            SizeBytes = summary.SizeBytes,
            FormattedSize = summary.FormattedSize,
            LastModifiedAt = summary.LastModifiedAt,
            ValidationStatus = summary.ValidationStatus,
            ValidationMessage = summary.ValidationMessage,
            CanValidate = summary.CanValidate,
            CanDelete = summary.CanDelete,
            LastValidatedAt = null
        });
    }

    /// <summary>
    /// Lazily yields top-level files only, and a missing directory yields nothing instead of
    /// throwing. Each enumeration lists the directory again.
    /// </summary>
    private IEnumerable<FileInfo> GetManagedFiles()
    {
        if (!Directory.Exists(_options.DirectoryPath))
        {
            yield break;
        }

        foreach (var path in Directory.GetFiles(_options.DirectoryPath, "*.db", SearchOption.TopDirectoryOnly))
        {
            yield return new FileInfo(path);
        }
    }

    /// <summary>
    /// A null or blank key returns null without listing the directory; the key is trimmed but not
    /// lowercased, and the comparison below ignores case.
    /// </summary>
    private FileInfo? FindManagedFile(string? shardKey)
    {
        var normalizedShardKey = Normalize(shardKey);
        if (string.IsNullOrWhiteSpace(normalizedShardKey))
        {
            return null;
        }

        return GetManagedFiles().FirstOrDefault(x =>
            Path.GetFileNameWithoutExtension(x.Name)
                .Equals(normalizedShardKey, StringComparison.OrdinalIgnoreCase));
    }

    private MessageDatabaseFileSummaryDto ToSummary(FileInfo file)
    {
        var shardKey = Path.GetFileNameWithoutExtension(file.Name);
        var (status, message, canOperate) = GetQuickStatus(file, shardKey);

        return new MessageDatabaseFileSummaryDto
        {
            ShardKey = shardKey,
            FileName = file.Name,
            SizeBytes = file.Length,
            FormattedSize = FormatBytes(file.Length),
            LastModifiedAt = file.LastWriteTimeUtc,
            ValidationStatus = status,
            ValidationMessage = message,
            CanValidate = canOperate,
            CanDelete = canOperate
        };
    }

    private async Task<MessageDatabaseFileSummaryDto> ToSummaryWithValidationAsync(FileInfo file, CancellationToken cancellationToken)
    {
        var summary = ToSummary(file);
        // Empty and misnamed files keep their quick status and are not opened, so only Ready files
        // reach the integrity check.
        if (summary.ValidationStatus is "Invalid" or "InvalidName" or "Missing")
        {
            return summary;
        }

        try
        {
            await using var connection = new SqliteConnection($"Data Source={file.FullName};Mode=ReadOnly;Pooling=False");
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA integrity_check;";
            var integrityResult = Convert.ToString(await command.ExecuteScalarAsync(cancellationToken)) ?? string.Empty;

            // An integrity_check result of "ok" maps to Healthy; any other first row maps to
            // ValidationFailed, with that row as the message.
            summary.ValidationStatus = string.Equals(integrityResult, "ok", StringComparison.OrdinalIgnoreCase)
                ? "Healthy"
                : "ValidationFailed";
            summary.ValidationMessage = string.Equals(integrityResult, "ok", StringComparison.OrdinalIgnoreCase)
                ? "SQLite integrity check passed."
                : integrityResult;
        }
        catch (Exception ex)
        {
            // The exception is recorded on the summary rather than rethrown, so one unreadable
            // file does not stop the listing.
            _logger.LogWarning(ex, "Failed to deep-validate message database file {File}", file.FullName);
            summary.ValidationStatus = "ValidationFailed";
            summary.ValidationMessage = ex.Message;
        }

        return summary;
    }

    /// <summary>
    /// The checks run in the order name, existence, size, and the first failure wins. Example: an
    /// empty zz.db is InvalidName, not Invalid. Empty files remain operable, while misnamed or
    /// missing files cannot be validated or deleted.
    /// </summary>
    private static (string Status, string Message, bool CanOperate) GetQuickStatus(FileInfo file, string shardKey)
    {
        if (!ShardFileNameRegex.IsMatch(shardKey))
        {
            return ("InvalidName", "File name does not match the managed shard naming rule.", false);
        }

        if (!file.Exists)
        {
            return ("Missing", "File is missing.", false);
        }

        if (file.Length <= 0)
        {
            return ("Invalid", "File is empty.", true);
        }

        return ("Ready", "File metadata is available.", true);
    }

    private static bool IsInvalidQuickStatus(FileInfo file)
    {
        var shardKey = Path.GetFileNameWithoutExtension(file.Name);
        var status = GetQuickStatus(file, shardKey).Status;
        return status is "Invalid" or "InvalidName";
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or reaches TB, then prints up to two
    /// decimals. Example: 1536 gives "1.5 KB", 1048576 gives "1 MB" and 0 gives "0 B".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        var units = new[] { "B", "KB", "MB", "GB", "TB" };
        var value = (double)bytes;
        var unitIndex = 0;

        while (value >= 1024 && unitIndex < units.Length - 1)
        {
            value /= 1024;
            unitIndex++;
        }

        return $"{value:0.##} {units[unitIndex]}";
    }

    /// <summary>
    /// Trims the value but keeps its case; blank input becomes null, so the filters treat it as
    /// absent.
    /// </summary>
    private static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
