using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.Application.Services;
using CalsaBex.MessageStorage.Options;

namespace CalsaBex.MessageStorage.Repositories;

[AutoConstructor]
public partial class MessageDatabaseFileOperationService : IMessageDatabaseFileOperationService
{
    /// <summary>
    /// Matches exactly two hexadecimal characters, such as "0a" or "FF". The anchors keep longer
    /// keys such as "0a1", or path pieces such as "../x", from matching.
    /// </summary>
    private static readonly Regex ShardKeyRegex = new(
        "^[0-9a-f]{2}$",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private readonly IConfiguration _configuration;
    private readonly ILogger<MessageDatabaseFileOperationService> _logger;
    /// <summary>
    /// Read from options.Value once, when the service is built; DirectoryPath is used only when
    /// configuration does not name one of the default paths.
    /// </summary>
    private readonly MessageStorageOptions _options;

    public MessageDatabaseFileOperationService(
        IConfiguration configuration,
        IOptions<MessageStorageOptions> options,
        ILogger<MessageDatabaseFileOperationService> logger)
    {
        _configuration = configuration;
        _options = options.Value;
        _logger = logger;
    }

    public async Task<MessageDatabaseFileValidationResultDto> ValidateFileAsync(
        string shardKey,
        CancellationToken cancellationToken = default)
    {
        // A null or blank key becomes null; otherwise " 0A " becomes "0a", so the file name built
        // later is "0a.db".
        var normalizedShardKey = NormalizeShardKey(shardKey);
        // Taken once, so every result returns the same timestamp whichever branch it takes.
        var validatedAt = DateTime.UtcNow;

        // Null means the key passed; a non-null result is returned at once, so no path is ever
        // built from an unchecked key.
        var unsafeValidationResult = CreateUnsafeValidationResult(normalizedShardKey, validatedAt);
        if (unsafeValidationResult is not null)
        {
            // Logs the raw input rather than the normalized key, so the log shows exactly what the
            // caller sent.
            _logger.LogWarning(
                "Rejected validation request for unsafe shard key: {ShardKey}",
                shardKey);
            return unsafeValidationResult;
        }

        // The null-forgiving operator holds because blank keys were rejected above.
        // BuildManagedFilePath can throw InvalidOperationException here, and nothing in this
        // method catches it.
        var filePath = BuildManagedFilePath(normalizedShardKey!);
        var fileName = Path.GetFileName(filePath);

        if (!File.Exists(filePath))
        {
            return new MessageDatabaseFileValidationResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = false,
                ValidationStatus = MessageDatabaseValidationStatuses.Missing,
                Message = "Database file does not exist.",
                ValidatedAt = validatedAt
            };
        }

        var fileInfo = new FileInfo(filePath);
        // A zero-byte file is reported as Invalid without being opened, since SQLite treats an
        // empty file as an empty database and the integrity check would then report ok.
        if (fileInfo.Length <= 0)
        {
            return new MessageDatabaseFileValidationResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = false,
                ValidationStatus = MessageDatabaseValidationStatuses.Invalid,
                Message = "Database file is empty.",
                ValidatedAt = validatedAt
            };
        }

        try
        {
            // ReadOnly mode keeps the check from creating or writing the file. Pooling=False means
            // disposing the connection closes the file, so no pooled handle stays open after the
            // method returns.
            await using var connection = new SqliteConnection($"Data Source={filePath};Mode=ReadOnly;Pooling=False");
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA integrity_check;";

            // integrity_check returns the single row "ok" when the file is sound; otherwise
            // ExecuteScalar reads only the first problem row, and that text becomes the Message.
            var scalar = await command.ExecuteScalarAsync(cancellationToken);
            var integrityCheckResult = Convert.ToString(scalar) ?? string.Empty;
            var isHealthy = string.Equals(integrityCheckResult, "ok", StringComparison.OrdinalIgnoreCase);

            return new MessageDatabaseFileValidationResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = isHealthy,
                ValidationStatus = isHealthy
                    ? MessageDatabaseValidationStatuses.Healthy
                    : MessageDatabaseValidationStatuses.ValidationFailed,
                Message = isHealthy ? "SQLite integrity check passed." : integrityCheckResult,
                ValidatedAt = validatedAt
            };
        }
        catch (Exception exception)
        {
            // This also catches open failures, such as a file that is not a SQLite database, and
            // cancellation; both are reported as ValidationFailed with the exception text.
            _logger.LogWarning(exception, "Validation failed for message database file {FilePath}", filePath);
            return new MessageDatabaseFileValidationResultDto
            {
                ShardKey = normalizedShardKey,
                FileName = fileName,
                Success = false,
                ValidationStatus = MessageDatabaseValidationStatuses.ValidationFailed,
                Message = exception.Message,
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

        var unsafeDeleteResult = CreateUnsafeDeleteResult(normalizedShardKey, deletedAt);
        if (unsafeDeleteResult is not null)
        {
            _logger.LogWarning(
                "Rejected delete request for unsafe shard key: {ShardKey}",
                shardKey);
            // The method never awaits, so every result, this one included, is wrapped with
            // Task.FromResult.
            return Task.FromResult(unsafeDeleteResult);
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

        // The main file goes first. If this call throws, the exception leaves the method before
        // the companion files are touched.
        File.Delete(filePath);
        // SQLite keeps the write-ahead log and shared-memory files beside the database as
        // "<path>-wal" and "<path>-shm". Removing them stops a leftover log from being applied to
        // a new database later created at the same path.
        DeleteCompanionFile($"{filePath}-wal");
        DeleteCompanionFile($"{filePath}-shm");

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
    /// A companion that does not exist is skipped rather than treated as an error, since a database
    /// that never used WAL mode has none.
    /// </summary>
    private static void DeleteCompanionFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    private string BuildManagedFilePath(string shardKey)
    {
        var managedRootPath = ResolveManagedDirectoryPath();
        // GetFullPath resolves any "." or ".." parts; for example, root "/data/messages" and key
        // "0a" give "/data/messages/0a.db".
        var candidatePath = Path.GetFullPath(Path.Combine(managedRootPath, $"{shardKey}.db"));

        // Rejects any full path that does not begin with the root string, ignoring case; the root
        // is compared exactly as ResolveManagedDirectoryPath returned it.
        if (!candidatePath.StartsWith(managedRootPath, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Resolved file path escapes the managed message database directory.");
        }

        return candidatePath;
    }

    private static string? NormalizeShardKey(string? shardKey)
    {
        return string.IsNullOrWhiteSpace(shardKey) ? null : shardKey.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Returns null when the key is non-blank and fits the two-hex rule; otherwise it builds an
    /// InvalidRequest result that echoes the key, so "abc" gives FileName "abc.db" and a blank key
    /// gives empty strings.
    /// </summary>
    private static MessageDatabaseFileValidationResultDto? CreateUnsafeValidationResult(
        string? shardKey,
        DateTime validatedAt)
    {
        return !string.IsNullOrWhiteSpace(shardKey) && ShardKeyRegex.IsMatch(shardKey)
            ? null
            : new MessageDatabaseFileValidationResultDto
            {
                ShardKey = shardKey ?? string.Empty,
                FileName = string.IsNullOrWhiteSpace(shardKey) ? string.Empty : $"{shardKey}.db",
                Success = false,
                ValidationStatus = MessageDatabaseValidationStatuses.InvalidRequest,
                Message = "Shard key must be a two-character hexadecimal identifier.",
                ValidatedAt = validatedAt
            };
    }

    /// <summary>
    /// Uses the same acceptance rule as the validation variant, but the delete result has no status
    /// field, so only Success = false and the message mark the rejection.
    /// </summary>
    private static MessageDatabaseFileDeleteResultDto? CreateUnsafeDeleteResult(
        string? shardKey,
        DateTime deletedAt)
    {
        return !string.IsNullOrWhiteSpace(shardKey) && ShardKeyRegex.IsMatch(shardKey)
            ? null
            : new MessageDatabaseFileDeleteResultDto
            {
                ShardKey = shardKey ?? string.Empty,
                FileName = string.IsNullOrWhiteSpace(shardKey) ? string.Empty : $"{shardKey}.db",
                Success = false,
                Message = "Shard key must be a two-character hexadecimal identifier.",
                DeletedAt = deletedAt
            };
    }

    private string ResolveManagedDirectoryPath()
    {
        // When the raw MessageStorage:DirectoryPath value is matched against the two default
        // relative paths, the files are placed in a "messages" folder under the active save's data
        // root instead.
        if (RuntimePathResolver.MatchesDefaultPath(
                _configuration["MessageStorage:DirectoryPath"],
                "./data/messages",
                "./saves/save0/data/messages"))
        {
            return Path.Combine(
                RuntimePathResolver.ResolveActiveSaveDataRoot(
                    RuntimePathsOptions.ResolveConfiguredHome(_configuration),
                    _configuration["DataDir"]),
                "messages");
        }

        // Otherwise the bound option is used; a relative value is resolved against the working
        // directory at call time, so "db/msgs" with working directory "/app" gives "/app/db/msgs".
        return Path.IsPathRooted(_options.DirectoryPath)
            ? _options.DirectoryPath
            : Path.GetFullPath(_options.DirectoryPath, Directory.GetCurrentDirectory());
    }
}
