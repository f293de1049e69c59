/*
 * Reports on the *.db files in the managed message database directory without changing them: an
 * overview of counts and sizes, a filtered and paged file list, and the details of one shard. Each
 * call lists the directory again through GetManagedFiles, and GetQuickStatus classifies each file
 * from its name and metadata alone. Only a list filtered by Healthy or ValidationFailed opens
 * every candidate file read-only and runs SQLite's integrity_check. The directory and save paths
 * are worked out from configuration again on each call.
 */
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.Application.Services;
using CalsaBex.MessageStorage.Options;
using Volo.Abp.Application.Dtos;

namespace CalsaBex.MessageStorage.Repositories;

[AutoConstructor]
public partial class MessageDatabaseFileQueryService : IMessageDatabaseFileQueryService
{
    /// <summary>
    /// Applied to file names without the .db extension, so "0A.db" passes and "backup.db" is
    /// reported as InvalidName.
    /// </summary>
    private static readonly Regex ShardFileNameRegex = new(
        "^[0-9a-f]{2}$",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private readonly IConfiguration _configuration;
    private readonly ILogger<MessageDatabaseFileQueryService> _logger;
    private readonly MessageStorageOptions _options;

    public MessageDatabaseFileQueryService(
        IConfiguration configuration,
        IOptions<MessageStorageOptions> options,
        ILogger<MessageDatabaseFileQueryService> logger)
    {
        _configuration = configuration;
        _options = options.Value;
        _logger = logger;
    }

    public Task<MessageDatabaseOverviewDto> GetOverviewAsync(CancellationToken cancellationToken = default)
    {
        var activeSaveContext = ResolveActiveSaveContext();
        // Read into a list once, so the count, the sums, the invalid count and the maximum all see
        // the same snapshot instead of listing the directory again for each.
        var files = GetManagedFiles().ToList();
        // InvalidFileCount counts only empty and badly named files. LastModifiedAt is null for an
        // empty directory, because Max throws when there are no elements.
        return Task.FromResult(new MessageDatabaseOverviewDto
        {
            ActiveSaveId = activeSaveContext.ActiveSaveId,
            SavesRootPath = activeSaveContext.SavesRootPath,
            SystemDataRootPath = activeSaveContext.DataRootPath,
            ActiveSaveDataRootPath = activeSaveContext.ActiveSaveDataRootPath,
            DirectoryPath = ResolveManagedDirectoryPath(),
            FileCount = files.Count,
            TotalSizeBytes = files.Sum(x => x.Length),
            FormattedTotalSize = FormatBytes(files.Sum(x => x.Length)),
            InvalidFileCount = files.Count(IsInvalidQuickStatus),
            LastModifiedAt = files.Count == 0 ? null : files.Max(x => x.LastWriteTimeUtc)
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
        // Only the integrity check sets Healthy or ValidationFailed, so filtering by either forces
        // a deep check. Other status filters, such as Ready, match the quick metadata status.
        var requiresDeepValidation =
            string.Equals(normalizedStatus, MessageDatabaseValidationStatuses.Healthy, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(normalizedStatus, MessageDatabaseValidationStatuses.ValidationFailed, StringComparison.OrdinalIgnoreCase);

        var summaries = new List<MessageDatabaseFileSummaryDto>();

        // Every file is summarised, and deep-checked when required, one at a time, before the key,
        // name and status filters run.
        foreach (var file in GetManagedFiles())
        {
            var summary = requiresDeepValidation
                ? await ToSummaryWithValidationAsync(file, cancellationToken)
                : ToSummary(file);

            summaries.Add(summary);
        }

        // The shard key must match exactly, the file name matches as a substring, and the status
        // matches exactly, all ignoring case. Blank filters are skipped. Results run newest first,
        // with ties sorted by file name.
        summaries = summaries
            .Where(x => string.IsNullOrWhiteSpace(normalizedShardKey) ||
                        x.ShardKey.Equals(normalizedShardKey, StringComparison.OrdinalIgnoreCase))
            .Where(x => string.IsNullOrWhiteSpace(normalizedFileName) ||
                        x.FileName.Contains(normalizedFileName, StringComparison.OrdinalIgnoreCase))
            .Where(x => string.IsNullOrWhiteSpace(normalizedStatus) ||
                        x.ValidationStatus.Equals(normalizedStatus, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(x => x.LastModifiedAt)
            .ThenBy(x => x.FileName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // A negative skip becomes 0 and a page size of zero or less defaults to 20, so SkipCount
        // -5 with MaxResultCount 0 returns the first 20 items.
        var skipCount = Math.Max(input.SkipCount, 0);
        var take = input.MaxResultCount <= 0 ? 20 : input.MaxResultCount;

        var items = summaries
            .Skip(skipCount)
            .Take(take)
            .ToList();

        // The total is the count after filtering and before paging, so callers can work out the
        // number of pages.
        return new PagedResultDto<MessageDatabaseFileSummaryDto>(summaries.Count, items);
    }

    public Task<MessageDatabaseFileDetailDto?> GetFileDetailAsync(
        string shardKey,
        CancellationToken cancellationToken = default)
    {
        // Looks the file up by its name without extension, ignoring case, and does not apply the
        // two-hex rule, so a file with the InvalidName status can still return details.
        var file = FindManagedFile(shardKey);
        if (file is null)
        {
            return Task.FromResult<MessageDatabaseFileDetailDto?>(null);
        }

        // Only the quick status is used; no integrity check runs here, and LastValidatedAt is
        // always null.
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
    /// The sequence is lazy, so the directory is resolved and listed when iteration starts, not
    /// when this method is called. A missing directory yields no files instead of throwing, and
    /// only the top level is searched.
    /// </summary>
    private IEnumerable<FileInfo> GetManagedFiles()
    {
        var directory = ResolveManagedDirectoryPath();
        if (!Directory.Exists(directory))
        {
            yield break;
        }

        foreach (var filePath in Directory.GetFiles(directory, "*.db", SearchOption.TopDirectoryOnly))
        {
            yield return new FileInfo(filePath);
        }
    }

    private FileInfo? FindManagedFile(string shardKey)
    {
        // Trims without lower-casing, since the comparison below ignores case.
        var normalizedShardKey = Normalize(shardKey);
        if (string.IsNullOrWhiteSpace(normalizedShardKey))
        {
            return null;
        }

        return GetManagedFiles().FirstOrDefault(x =>
            Path.GetFileNameWithoutExtension(x.Name)
                .Equals(normalizedShardKey, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// CanValidate and CanDelete share one flag, which is true only for empty and Ready files.
    /// </summary>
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

    /// <summary>
    /// Starts from the quick summary and skips opening the database for empty, badly named or
    /// missing files, which keep their quick status.
    /// </summary>
    private async Task<MessageDatabaseFileSummaryDto> ToSummaryWithValidationAsync(
        FileInfo file,
        CancellationToken cancellationToken)
    {
        var summary = ToSummary(file);
        if (summary.ValidationStatus is MessageDatabaseValidationStatuses.Invalid
            or MessageDatabaseValidationStatuses.InvalidName
            or MessageDatabaseValidationStatuses.Missing)
        {
            return summary;
        }

        try
        {
            // A read-only, unpooled connection, so the check neither changes the file nor keeps a
            // handle open afterwards.
            await using var connection = new SqliteConnection($"Data Source={file.FullName};Mode=ReadOnly;Pooling=False");
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA integrity_check;";

            var scalar = await command.ExecuteScalarAsync(cancellationToken);
            var integrityCheckResult = Convert.ToString(scalar) ?? string.Empty;

            // The "ok" result is compared ignoring case. Any other text, the first problem the
            // check reports, becomes the message.
            summary.ValidationStatus = string.Equals(integrityCheckResult, "ok", StringComparison.OrdinalIgnoreCase)
                ? MessageDatabaseValidationStatuses.Healthy
                : MessageDatabaseValidationStatuses.ValidationFailed;
            summary.ValidationMessage = string.Equals(integrityCheckResult, "ok", StringComparison.OrdinalIgnoreCase)
                ? "SQLite integrity check passed."
                : integrityCheckResult;
        }
        catch (Exception exception)
        {
            // A failure, cancellation included, marks only this file as ValidationFailed, and the
            // loop in GetFilesAsync moves on to the next file.
            _logger.LogWarning(exception, "Failed to deep-validate message database file {File}", file.FullName);
            summary.ValidationStatus = MessageDatabaseValidationStatuses.ValidationFailed;
            summary.ValidationMessage = exception.Message;
        }

        return summary;
    }

    /// <summary>
    /// The checks run in order: name, existence, size. A badly named file is InvalidName even when
    /// it is empty. An empty file with a good name stays operable, so it can still be validated or
    /// deleted.
    /// </summary>
    private static (string Status, string Message, bool CanOperate) GetQuickStatus(FileInfo file, string shardKey)
    {
        if (!ShardFileNameRegex.IsMatch(shardKey))
        {
            return (MessageDatabaseValidationStatuses.InvalidName, "File name does not match the managed shard naming rule.", false);
        }

        // Missing covers a file removed after the directory was listed.
        if (!file.Exists)
        {
            return (MessageDatabaseValidationStatuses.Missing, "File is missing.", false);
        }

        if (file.Length <= 0)
        {
            return (MessageDatabaseValidationStatuses.Invalid, "File is empty.", true);
        }

        return (MessageDatabaseValidationStatuses.Ready, "File metadata is available.", true);
    }

    /// <summary>
    /// Feeds the overview's InvalidFileCount; Missing and Ready files are not counted.
    /// </summary>
    private static bool IsInvalidQuickStatus(FileInfo file)
    {
        var shardKey = Path.GetFileNameWithoutExtension(file.Name);
        var (status, _, _) = GetQuickStatus(file, shardKey);
        return status is MessageDatabaseValidationStatuses.Invalid or MessageDatabaseValidationStatuses.InvalidName;
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit reaches TB, then prints up to two
    /// decimals using the current culture. For example, 1536 gives "1.5 KB" and 1048576 gives "1
    /// MB"; larger values stay in TB.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        double value = bytes;
        var order = 0;

        while (value >= 1024 && order < sizes.Length - 1)
        {
            value /= 1024;
            order++;
        }

        return $"{value:0.##} {sizes[order]}";
    }

    /// <summary>
    /// Trims but does not lower-case; the callers compare ignoring case instead.
    /// </summary>
    private static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private string ResolveManagedDirectoryPath()
    {
        // If the configured directory is an absolute path, use it directly.
        // If it's a default relative path, redirect to the active save's
        // data/messages folder.
        if (RuntimePathResolver.MatchesDefaultPath(
                _configuration["MessageStorage:DirectoryPath"],
                "./data/messages",
                "./saves/save0/data/messages"))
        {
            // This path is reported as DirectoryPath in the overview, and GetManagedFiles lists
            // files from it.
            return Path.Combine(
                RuntimePathResolver.ResolveActiveSaveDataRoot(
                    RuntimePathsOptions.ResolveConfiguredHome(_configuration),
                    _configuration["DataDir"]),
                "messages");
        }

        return Path.IsPathRooted(_options.DirectoryPath)
            ? _options.DirectoryPath
            : Path.GetFullPath(_options.DirectoryPath, Directory.GetCurrentDirectory());
    }

    /// <summary>
    /// Gathers the save-related paths for the overview from configuration. The active save id is
    /// the name of the folder above the active save data root, so ".../saves/save2/data" gives
    /// "save2"; when there is no parent it falls back to "save0".
    /// </summary>
    private (string ActiveSaveId, string SavesRootPath, string DataRootPath, string ActiveSaveDataRootPath) ResolveActiveSaveContext()
    {
        var runtimeHome = RuntimePathsOptions.ResolveConfiguredHome(_configuration);
        var dataRootPath = RuntimePathResolver.ResolveDataRoot(runtimeHome, _configuration["DataDir"]);
        // The saves root is a "saves" folder under the runtime root, which is worked out from the
        // data root.
        var savesRootPath = Path.Combine(RuntimePathResolver.ResolveRuntimeRootFromDataRoot(dataRootPath), "saves");
        var activeSaveDataRootPath = RuntimePathResolver.ResolveActiveSaveDataRoot(runtimeHome, _configuration["DataDir"]);
        var activeSaveSlotPath = Directory.GetParent(activeSaveDataRootPath)?.FullName;

        return (
            ActiveSaveId: string.IsNullOrWhiteSpace(activeSaveSlotPath) ? "save0" : Path.GetFileName(activeSaveSlotPath),
            SavesRootPath: savesRootPath,
            DataRootPath: dataRootPath,
            ActiveSaveDataRootPath: activeSaveDataRootPath);
    }
}
