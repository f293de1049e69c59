/*
 * Stores debug messages and their linked exception logs in SQLite through LinqToDB. Each method
 * opens its own DebugDatabaseContext and disposes it on return, so no connection is shared between
 * calls. The list queries eager-load ExceptionLog and return newest first. Failures are logged and
 * rethrown, except in GetDatabaseFileSize, which logs them and returns 0. DeleteOlderThanAsync
 * removes exception logs before the messages they point to.
 */
namespace CalsaBex.DebugData.Repositories;

using Entities;
using Infrastructure;
using LinqToDB;
using LinqToDB.Async;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Options;

public class LinqToDbDebugMessageRepository(
    IOptions<DebugDatabaseOptions> options,
    ILogger<LinqToDbDebugMessageRepository> logger) : IDebugMessageRepository
{
    /// <summary>
    /// The same string is used both to connect and, in GetDatabaseFileSize, to find the database
    /// file on disk.
    /// </summary>
    private readonly string _connectionString = options.Value.ConnectionString;
    private readonly DebugDatabaseOptions _options = options.Value;

    public async Task<long> AddAsync(
        DebugMessage debugMessage,
        ExceptionLog exceptionLog,
        CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = new DebugDatabaseContext(_connectionString);

            // The message is inserted first because the exception log needs the generated key.
            // That key comes back as an object and is converted to long before being stored as the
            // log's link.
            var messageId = await db.InsertWithIdentityAsync(debugMessage, token: cancellationToken);
            exceptionLog.DebugMessageId = Convert.ToInt64(messageId);

            await db.InsertAsync(exceptionLog, token: cancellationToken);

            logger.LogInformation(
                "Added debug message {MessageId} for platform {Platform}",
                messageId,
                debugMessage.Platform);

            return Convert.ToInt64(messageId);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to add debug message for platform {Platform}", debugMessage.Platform);
            // A bare throw keeps the original stack trace while still logging the platform that
            // failed.
            throw;
        }
    }

    public async Task<DebugMessage?> GetByIdAsync(long id, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = new DebugDatabaseContext(_connectionString);

            // LoadWith fetches the related ExceptionLog in the same query. The result is null when
            // no row has this id.
            return await db.GetTable<DebugMessage>()
                .LoadWith(m => m.ExceptionLog)
                .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get debug message {MessageId}", id);
            throw;
        }
    }

    public async Task<List<DebugMessage>> GetByPlatformAsync(
        string platform,
        CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = new DebugDatabaseContext(_connectionString);

            // Only messages whose platform equals the argument are returned, each with its
            // exception log, newest first.
            return await db.GetTable<DebugMessage>()
                .Where(dm => dm.Platform == platform)
                .LoadWith(m => m.ExceptionLog)
                .OrderByDescending(dm => dm.Timestamp)
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get debug messages for platform {Platform}", platform);
            throw;
        }
    }

    public async Task<List<DebugMessage>> GetByDateRangeAsync(
        DateTime startDate,
        DateTime endDate,
        CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = new DebugDatabaseContext(_connectionString);

            return await db.GetTable<DebugMessage>()
                .Where(dm => dm.Timestamp >= startDate && dm.Timestamp < endDate)
                .LoadWith(m => m.ExceptionLog)
                .OrderByDescending(dm => dm.Timestamp)
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get debug messages for date range {Start} to {End}", startDate, endDate);
            throw;
        }
    }

    public async Task<List<DebugMessage>> GetByExceptionTypeAsync(
        string exceptionType,
        CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = new DebugDatabaseContext(_connectionString);

            return await db.GetTable<DebugMessage>()
                .Where(dm => dm.ExceptionLog != null && dm.ExceptionLog.ExceptionType.Contains(exceptionType))
                .LoadWith(m => m.ExceptionLog)
                .OrderByDescending(dm => dm.Timestamp)
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get debug messages for exception type {ExceptionType}", exceptionType);
            throw;
        }
    }

    public async Task<List<DebugMessage>> QueryAsync(
        string? platform = null,
        DateTime? startDate = null,
        DateTime? endDate = null,
        string? exceptionType = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = new DebugDatabaseContext(_connectionString);

            // A filter is ignored when its argument is null, and for the string filters also when
            // it is blank; with every argument null, all messages are returned. Dates use the same
            // half-open range as GetByDateRangeAsync.
            return await db.GetTable<DebugMessage>()
                .Where(dm =>
                    (string.IsNullOrWhiteSpace(platform) || dm.Platform == platform) &&
                    (!startDate.HasValue || dm.Timestamp >= startDate.Value) &&
                    (!endDate.HasValue || dm.Timestamp < endDate.Value) &&
                    (string.IsNullOrWhiteSpace(exceptionType) ||
                     (dm.ExceptionLog != null && dm.ExceptionLog.ExceptionType.Contains(exceptionType))))
                .LoadWith(m => m.ExceptionLog)
                .OrderByDescending(dm => dm.Timestamp)
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to query debug messages");
            throw;
        }
    }

    public async Task<int> DeleteOlderThanAsync(DateTime cutoffDate, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = new DebugDatabaseContext(_connectionString);

            // First, get the debug message IDs that will be deleted
            var messageIds = await db.GetTable<DebugMessage>()
                .Where(dm => dm.Timestamp < cutoffDate)
                .Select(dm => dm.Id)
                .ToListAsync(cancellationToken);

            // When nothing is old enough, it returns 0 without issuing either delete.
            if (messageIds.Count == 0)
            {
                return 0;
            }

            // Delete exception logs first
            await db.GetTable<ExceptionLog>()
                .Where(el => messageIds.Contains(el.DebugMessageId))
                .DeleteAsync(cancellationToken);

            // Then delete debug messages
            var deletedCount = await db.GetTable<DebugMessage>()
                .Where(dm => dm.Timestamp < cutoffDate)
                .DeleteAsync(cancellationToken);

            logger.LogInformation(
                "Deleted {Count} debug messages older than {CutoffDate}",
                deletedCount,
                cutoffDate);

            return deletedCount;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to delete debug messages older than {CutoffDate}", cutoffDate);
            throw;
        }
    }

    public async Task<int> GetCountAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var db = new DebugDatabaseContext(_connectionString);

            return await db.GetTable<DebugMessage>().CountAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get debug message count");
            throw;
        }
    }

    public long GetDatabaseFileSize()
    {
        try
        {
            // The path comes from stripping the prefix: "Data Source=./data/debug.db" becomes
            // "./data/debug.db", which resolves against the current working directory.
            var dbPath = _connectionString.Replace("Data Source=", string.Empty).Trim();

            if (File.Exists(dbPath))
            {
                var fileInfo = new FileInfo(dbPath);
                return fileInfo.Length;
            }

            // A missing file reports 0, the same as an empty file or a failed read.
            // CheckIntegrityAsync treats all of these as failure.
            return 0;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get database file size");
            return 0;
        }
    }
}
