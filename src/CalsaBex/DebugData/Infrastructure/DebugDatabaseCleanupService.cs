/*
 * Deletes old debug records and reports the database's size and health, reading the retention
 * period, the size threshold and the cleanup switch from options. PerformCleanupAsync turns
 * RetentionDays into a UTC cutoff, asks the repository to delete older records, then calls
 * LogDatabaseSizeAsync. None of the three methods lets an exception escape: each logs it, and
 * CheckIntegrityAsync returns false instead.
 */
namespace CalsaBex.DebugData.Infrastructure;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Options;
using Repositories;

public class DebugDatabaseCleanupService(
    IDebugMessageRepository repository,
    ILogger<DebugDatabaseCleanupService> logger,
    IOptions<DebugDatabaseOptions> options)
{
    /// <summary>
    /// The options value is read once, when the service is constructed, and kept for its lifetime.
    /// </summary>
    private readonly DebugDatabaseOptions _options = options.Value;

    public async Task PerformCleanupAsync(CancellationToken cancellationToken = default)
    {
        if (!_options.AutoCleanup)
        {
            logger.LogInformation("Debug database auto-cleanup is disabled");
            return;
        }

        try
        {
            // With the default 90, anything stamped more than 90 days before now is removed. A
            // RetentionDays of 0 puts the cutoff at the current instant.
            var cutoffDate = DateTime.UtcNow.AddDays(-_options.RetentionDays);

            logger.LogInformation(
                "Starting debug database cleanup: removing records older than {CutoffDate} (Retention: {RetentionDays} days)",
                cutoffDate,
                _options.RetentionDays);

            // The repository rethrows database errors, so a failed delete lands in the catch below
            // and skips the size report.
            var deletedCount = await repository.DeleteOlderThanAsync(cutoffDate, cancellationToken);

            logger.LogInformation(
                "Debug database cleanup completed: {DeletedCount} records removed",
                deletedCount);

            // Log database size after cleanup
            await LogDatabaseSizeAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to perform debug database cleanup");
        }
    }

    public async Task LogDatabaseSizeAsync()
    {
        try
        {
            var fileSize = repository.GetDatabaseFileSize();
            // Converts bytes to MiB: 524,288,000 bytes gives 500.00, which equals the default
            // threshold and does not warn because the comparison below is strict.
            var fileSizeMB = fileSize / (1024.0 * 1024.0);
            var recordCount = await repository.GetCountAsync();

            logger.LogInformation(
                "Debug database size: {FileSize:F2} MB, records: {RecordCount}",
                fileSizeMB,
                recordCount);

            if (fileSizeMB > _options.MaxDatabaseSizeMB)
            {
                logger.LogWarning(
                    "Debug database size {FileSize:F2} MB exceeds threshold {MaxSize} MB. Consider reducing retention period or performing manual cleanup.",
                    fileSizeMB,
                    _options.MaxDatabaseSizeMB);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to retrieve debug database statistics");
        }
    }

    public async Task<bool> CheckIntegrityAsync()
    {
        try
        {
            var fileSize = repository.GetDatabaseFileSize();

            // The repository returns 0 for a missing file, an empty file, or a file whose size
            // could not be read, so all three count as failure.
            if (fileSize == 0)
            {
                logger.LogWarning("Debug database file does not exist or is empty");
                return false;
            }

            var recordCount = await repository.GetCountAsync();

            logger.LogInformation(
                "Debug database integrity check: {RecordCount} records, {FileSize} bytes",
                recordCount,
                fileSize);

            // True only means the file is non-empty and a count query succeeded; the contents are
            // not checked any further.
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Debug database integrity check failed");
            return false;
        }
    }
}
