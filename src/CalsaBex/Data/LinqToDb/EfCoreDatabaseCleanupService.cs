/*
 * Removes stored data from the relational database and compacts it. Each operation runs its work
 * inside a context supplied by the runtime context factory's UseAsync. Archived-session cleanup
 * first reads ids, then deletes content blocks before messages, and leaves the session rows
 * themselves in place. The full reset deletes seven tables in child-before-parent order within one
 * transaction, so a failure leaves every table as it was. Vacuuming works only on SQLite and runs
 * VACUUM only when auto_vacuum is off.
 */
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.Data.Relational;
using CalsaBex.Data.LinqToDb;
using CalsaBex.Models;

namespace CalsaBex.Data.LinqToDb;

public sealed class EfCoreDatabaseCleanupService : IDatabaseCleanupService
{
    private readonly ILogger<EfCoreDatabaseCleanupService> _logger;
    /// <summary>
    /// Every method hands its work to UseAsync as a callback and receives the context there, rather
    /// than holding a context between calls.
    /// </summary>
    private readonly LinqToDbRelationalRuntimeContextFactory _runtimeContextFactory;

    public EfCoreDatabaseCleanupService(
        LinqToDbRelationalRuntimeContextFactory runtimeContextFactory,
        ILogger<EfCoreDatabaseCleanupService> logger)
    {
        _runtimeContextFactory = runtimeContextFactory;
        _logger = logger;
    }

    public async Task<int> DeleteArchivedSessionsAsync(
        CancellationToken cancellationToken = default)
    {
        return await _runtimeContextFactory.UseAsync(async context =>
        {
            _logger.LogDebug("Starting cleanup of archived session messages");
            // Status is stored as an int column, so the enum is cast for the comparison. The id
            // list is materialised because it feeds the message lookup, the message delete and the
            // returned count.
            var archivedSessionIds = await context.Table<SessionRow>()
                .Where(session => session.Status == (int)SessionStatus.Archived)
                .Select(session => session.Id)
                .ToListAsync(cancellationToken);

            if (archivedSessionIds.Count == 0)
            {
                _logger.LogDebug("No archived sessions found to clean");
                return 0;
            }

            _logger.LogInformation("Found {Count} archived sessions to clean", archivedSessionIds.Count);
            var messageIds = await context.Table<SessionMessageRow>()
                .Where(message => archivedSessionIds.Contains(message.SessionId))
                .Select(message => message.Id)
                .ToListAsync(cancellationToken);

            // Blocks are deleted before their messages so that no block is left referring to a
            // removed MessageId. Neither delete runs when the archived sessions hold no messages.
            if (messageIds.Count > 0)
            {
                await context.Table<MessageContentBlockRow>()
                    .Where(block => messageIds.Contains(block.MessageId))
                    .DeleteAsync(cancellationToken);

                await context.Table<SessionMessageRow>()
                    .Where(message => archivedSessionIds.Contains(message.SessionId))
                    .DeleteAsync(cancellationToken);
            }

            _logger.LogInformation(
                "Successfully cleaned {SessionCount} archived sessions with {MessageCount} messages",
                archivedSessionIds.Count,
                messageIds.Count);

            // The result counts archived sessions, not deleted rows; for example, 3 archived
            // sessions holding 40 messages return 3.
            return archivedSessionIds.Count;
        }, cancellationToken);
    }

    public async Task<int> DeleteAllRelationalDataAsync(
        CancellationToken cancellationToken = default)
    {
        return await _runtimeContextFactory.UseAsync(async context =>
        {
            _logger.LogWarning("Deleting all primary relational data (system reset)");

            var deleted = 0;
            // All deletes share one transaction so the reset is all or nothing. Tables go from
            // dependents to parents: blocks, then messages, then session records, then sessions,
            // then the remaining tables.
            await context.Connection.BeginTransactionAsync(cancellationToken);
            try
            {
                // Each DeleteAsync returns its affected row count, so deleted is the total across
                // all seven tables; for example, 120 blocks, 30 messages and 5 sessions add up to
                // 155.
                deleted += await context.Table<MessageContentBlockRow>().DeleteAsync(cancellationToken);
                deleted += await context.Table<SessionMessageRow>().DeleteAsync(cancellationToken);
                deleted += await context.Table<SessionStateRecordRow>().DeleteAsync(cancellationToken);
                deleted += await context.Table<SessionRow>().DeleteAsync(cancellationToken);
                deleted += await context.Table<UserSoulFavoriteRow>().DeleteAsync(cancellationToken);
                deleted += await context.Table<HeroRow>().DeleteAsync(cancellationToken);
                deleted += await context.Table<ProjectRow>().DeleteAsync(cancellationToken);
                await context.Connection.CommitTransactionAsync(cancellationToken);
            }
            catch
            {
                // Any exception rolls back the deletes already made, then is rethrown to the
                // caller.
                await context.Connection.RollbackTransactionAsync(cancellationToken);
                throw;
            }

            _logger.LogInformation(
                "Deleted {Count} primary relational rows during system reset",
                deleted);

            return deleted;
        }, cancellationToken);
    }

    public async Task VacuumDatabaseAsync(
        CancellationToken cancellationToken = default)
    {
        await _runtimeContextFactory.UseAsync(async context =>
        {
            _logger.LogInformation("Starting database vacuum to reclaim space");

            // Only SQLite is handled; any other provider throws before any SQL is sent.
            if (context.Provider != DatabaseProvider.Sqlite)
            {
                throw new NotSupportedException("Unsupported database provider");
            }

            var autoVacuumMode = await context.Connection.ExecuteAsync<int>(
                "PRAGMA auto_vacuum",
                cancellationToken);
            if (autoVacuumMode > 0)
            {
                _logger.LogInformation(
                    "SQLite auto_vacuum is enabled (mode={AutoVacuumMode}), skipping manual VACUUM",
                    autoVacuumMode);
                return 0;
            }

            _logger.LogInformation("SQLite auto_vacuum is disabled, running manual VACUUM");
            await context.Connection.ExecuteAsync("VACUUM", cancellationToken);
            _logger.LogInformation("SQLite VACUUM completed successfully");

            // UseAsync needs a value from the callback, and VacuumDatabaseAsync ignores the 0
            // returned here and above.
            return 0;
        }, cancellationToken);
    }
}
