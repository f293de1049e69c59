/*
 * Validates or deletes the SQLite message database file for one shard, where a shard key is two
 * hexadecimal characters naming a `<key>.db` file in the configured directory. Both public methods
 * follow the same path: trim and lowercase the key, turn anything that fails the two-hex pattern
 * into a failure DTO, resolve the full path under the directory, then act on the file. Validation
 * opens the file read-only and runs SQLite's integrity check, and every outcome, exceptions
 * included, becomes a result DTO. Deletion removes the file and then its -wal and -shm companions.
 */
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.Application.Services;
using CalsaBex.MessageStorage.Options;
using System.Data.Common;

namespace CalsaBex.MessageStorage.Repositories;

[AutoConstructor]
public partial class MessageDatabaseFileOperationService : IMessageDatabaseFileOperationService
{
    /// <summary>
    /// Matches exactly two hex digits, such as "0a" or "ff"; keys reach it already lowercased by
    /// NormalizeShardKey.
    /// </summary>
    private static readonly Regex ShardKeyRegex = new("^[0-9a-f]{2}$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private readonly ILogger<MessageDatabaseFileOperationService> _logger;
    private readonly MessageStorageOptions _options;

    public MessageDatabaseFileOperationService(
        IOptions<MessageStorageOptions> options,
        ILogger<MessageDatabaseFileOperationService> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    public async Task<MessageDatabaseFileValidationResultDto> ValidateFileAsync(
        string shardKey,
        CancellationToken cancellationToken = default)
    {
        // Example: " 3F " becomes "3f", which passes the pattern and maps to 3f.db; null or
        // whitespace becomes null and is rejected in the next step.
        var normalizedShardKey = NormalizeShardKey(shardKey);
        var validatedAt = DateTime.UtcNow;

        // The key is checked before BuildManagedFilePath, so only two-hex keys reach path
        // construction and the log below records the raw input rather than the normalized key.
        var unsafeResult = CreateUnsafeValidationResult(normalizedShardKey, validatedAt);
        if (unsafeResult is not null)
        {
            _logger.LogWarning("Rejected validation request for unsafe shard key: {ShardKey}", shardKey);

            return unsafeResult;
        }

        var filePath = BuildManagedFilePath(normalizedShardKey!);
        var fileName = Path.GetFileName(filePath);
        if (!File.Exists(filePath))
        {
            return new MessageDatabaseFileValidationResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = false,
                ValidationStatus = "Missing",
                Message = "Database file does not exist.",
                ValidatedAt = validatedAt
            };
        }

        var fileInfo = new FileInfo(filePath);
        // A zero-length file is reported as Invalid without being opened.
        if (fileInfo.Length <= 0)
        {
            return new MessageDatabaseFileValidationResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = false,
                ValidationStatus = "Invalid",
                Message = "Database file is empty.",
                ValidatedAt = validatedAt
            };
        }

        try
        {
            // Mode=ReadOnly keeps the check from writing to the file, and Pooling=False makes
            // disposal close the underlying handle instead of keeping it in a pool.
            await using var connection = new SqliteConnection($"Data Source={filePath};Mode=ReadOnly;Pooling=False");
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA integrity_check;";
            // integrity_check returns a single row "ok" for a sound database, and otherwise its
            // first row describes a problem, which becomes the Message; a null scalar becomes an
            // empty string and counts as a failure.
            var integrityResult = Convert.ToString(await command.ExecuteScalarAsync(cancellationToken)) ?? string.Empty;

            var success = string.Equals(integrityResult, "ok", StringComparison.OrdinalIgnoreCase);
            return new MessageDatabaseFileValidationResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = success,
                ValidationStatus = success ? "Healthy" : "ValidationFailed",
                Message = success ? "SQLite integrity check passed." : integrityResult,
                ValidatedAt = validatedAt
            };
        }
        catch (Exception ex)
        {
            // Open or query errors, such as a file that is not a SQLite database, are reported as
            // ValidationFailed with the exception message instead of being thrown.
            _logger.LogWarning(ex, "Validation failed for message database file {FilePath}", filePath);

            return new MessageDatabaseFileValidationResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = false,
                ValidationStatus = "ValidationFailed",
                Message = ex.Message,
                ValidatedAt = validatedAt
            };
        }
    }

    public Task<MessageDatabaseFileDeleteResultDto> DeleteFileAsync(
        string shardKey,
        CancellationToken cancellationToken = default)
    {
        var normalizedShardKey = NormalizeShardKey(shardKey);
        var deletedAt = DateTime.UtcNow;
        var unsafeResult = CreateUnsafeDeleteResult(normalizedShardKey, deletedAt);

        if (unsafeResult is not null)
        {
            _logger.LogWarning("Rejected delete request for unsafe shard key: {ShardKey}", shardKey);

            return Task.FromResult(unsafeResult);
        }

        var filePath = BuildManagedFilePath(normalizedShardKey!);
        var fileName = Path.GetFileName(filePath);
        if (!File.Exists(filePath))
        {
            return Task.FromResult(new MessageDatabaseFileDeleteResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = false,
                Message = "Database file does not exist.",
                DeletedAt = deletedAt
            });
        }

        // Errors from File.Delete propagate to the caller; only a bad key or a missing file
        // produces a failure DTO here.
        File.Delete(filePath);
        // SQLite can keep write-ahead log and shared-memory files beside the database, and these
        // are removed after the main file so none remain for this shard.
        DeleteCompanionFile(filePath + "-wal");
        DeleteCompanionFile(filePath + "-shm");

        _logger.LogInformation("Deleted message database file {FilePath}", filePath);

        return Task.FromResult(new MessageDatabaseFileDeleteResultDto
        {
            ShardKey = normalizedShardKey,
            FileName = fileName,
            Success = true,
            Message = "Database file deleted successfully.",
            DeletedAt = deletedAt
        });
    }

    /// <summary>
    /// A missing companion is normal, for example when the database never used WAL mode, so it is
    /// skipped rather than treated as an error.
    /// </summary>
    private static void DeleteCompanionFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Both paths are resolved with GetFullPath before the prefix comparison; with a two-hex key
    /// the result is directory/ab.db, so the exception is reached only by other input.
    /// </summary>
    private string BuildManagedFilePath(string shardKey)
    {
        var basePath = Path.GetFullPath(_options.DirectoryPath);
        var filePath = Path.GetFullPath(Path.Combine(basePath, $"{shardKey}.db"));

        if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Resolved file path escapes the managed message database directory.");
        }

        return filePath;
    }

    /// <summary>
    /// Null, empty or whitespace input returns null, which the two result helpers turn into a
    /// failure with empty ShardKey and FileName.
    /// </summary>
    private static string? NormalizeShardKey(string? shardKey)
    {
        if (string.IsNullOrWhiteSpace(shardKey))
        {
            return null;
        }

        return shardKey.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Returns null when the key is acceptable, otherwise a failure with status InvalidRequest; for
    /// input "abc" it carries ShardKey "abc" and FileName "abc.db".
    /// </summary>
    private static MessageDatabaseFileValidationResultDto? CreateUnsafeValidationResult(
        string? shardKey,
        DateTime validatedAt)
    {
        if (!string.IsNullOrWhiteSpace(shardKey) && ShardKeyRegex.IsMatch(shardKey))
        {
            return null;
        }

        return new MessageDatabaseFileValidationResultDto
        {
            ShardKey = shardKey ?? string.Empty,
            FileName = string.IsNullOrWhiteSpace(shardKey) ? string.Empty : $"{shardKey}.db",
            Success = false,
            ValidationStatus = "InvalidRequest",
            Message = "Shard key must be a two-character hexadecimal identifier.",
            ValidatedAt = validatedAt
        };
    }

    /// <summary>
    /// Same check as CreateUnsafeValidationResult, for the delete DTO, which has no status field.
    /// </summary>
    private static MessageDatabaseFileDeleteResultDto? CreateUnsafeDeleteResult(
        string? shardKey,
        DateTime deletedAt)
    {
        if (!string.IsNullOrWhiteSpace(shardKey) && ShardKeyRegex.IsMatch(shardKey))
        {
            return null;
        }

        return new MessageDatabaseFileDeleteResultDto
        {
            ShardKey = shardKey ?? string.Empty,
            FileName = string.IsNullOrWhiteSpace(shardKey) ? string.Empty : $"{shardKey}.db",
            Success = false,
            Message = "Shard key must be a two-character hexadecimal identifier.",
            DeletedAt = deletedAt
        };
    }
}
