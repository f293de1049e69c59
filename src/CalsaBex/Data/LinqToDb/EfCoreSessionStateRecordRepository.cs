/*
 * Stores and reads per-day session status records through a LinqToDB connection borrowed from the
 * EF Core context. Reads return the records in a date range, ordered by date and then by session.
 * Writes are an update-then-insert upsert keyed on session, status and calendar day. Repeating a
 * call for the same triple on one day refreshes CreatedAt instead of adding a second row.
 */
using LinqToDB.Async;
using CalsaBex.DomainServices;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.Data.Relational;
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;


namespace CalsaBex.Data.LinqToDb;

public class EfCoreSessionStateRecordRepository(
    IDbContextProvider<CalsaBexDbContext> dbContextProvider,
    LinqToDbRelationalRuntimeContextFactory runtimeContextFactory) :
    LinqToDbRuntimeRepositoryBase<SessionStateRecord, Guid>(dbContextProvider, runtimeContextFactory),
    ISessionStateRecordRepository
{
    public Task<List<SessionStateRecord>> GetRecordsByDateRangeAsync(DateTime start, DateTime end)
    {
        return WithRuntimeContextAsync(async context =>
        {
            // Both bounds are inclusive. ThenBy on SessionId gives a fixed order among records
            // that share a date.
            var rows = await context.Table<SessionStateRecordRow>()
                .Where(record => record.RecordDate >= start && record.RecordDate <= end)
                .OrderBy(record => record.RecordDate)
                .ThenBy(record => record.SessionId)
                .ToListAsync();
            return rows.Select(LinqToDbRelationalEntityMapper.ToEntity).ToList();
        });
    }

    public Task RecordStateChangeAsync(Guid sessionId, CalsaBex.Models.SessionStatus status, DateTime recordDate)
    {
        return WithRuntimeContextAsync(async context =>
        {
            // Truncates to midnight, so 15:30 on a day becomes 00:00 of that day and every change
            // on that day matches the same row.
            var normalizedDate = recordDate.Date;
            var createdAtUtc = DateTime.UtcNow;
            var statusValue = status.ToString();
            var recordId = Guid.NewGuid();
            // On SQLite the Guid is sent as its string form rather than as a Guid value. The same
            // parameter object is reused by the insert below.
            var sessionIdParameter = context.Provider == DatabaseProvider.Sqlite
                ? new LinqToDB.Data.DataParameter("sessionId", sessionId.ToString())
                : new LinqToDB.Data.DataParameter("sessionId", sessionId);

            var updated = await LinqToDB.Data.DataContextExtensions.ExecuteAsync(
                context.Connection,
                "UPDATE SessionStateRecords SET CreatedAt = @createdAt WHERE SessionId = @sessionId AND Status = @status AND RecordDate = @recordDate",
                sessionIdParameter,
                new LinqToDB.Data.DataParameter("createdAt", createdAtUtc),
                new LinqToDB.Data.DataParameter("status", statusValue),
                new LinqToDB.Data.DataParameter("recordDate", normalizedDate));
            // A positive count means a row for this session, status and day already existed and
            // its CreatedAt was refreshed, so no insert is done.
            if (updated > 0)
            {
                return 0;
            }

            var recordIdParameter = context.Provider == DatabaseProvider.Sqlite
                ? new LinqToDB.Data.DataParameter("id", recordId.ToString())
                : new LinqToDB.Data.DataParameter("id", recordId);
            await LinqToDB.Data.DataContextExtensions.ExecuteAsync(context.Connection,
                "INSERT INTO SessionStateRecords (Id, SessionId, Status, RecordDate, CreatedAt) VALUES (@id, @sessionId, @status, @recordDate, @createdAt)",
                recordIdParameter,
                sessionIdParameter,
                new LinqToDB.Data.DataParameter("status", statusValue),
                new LinqToDB.Data.DataParameter("recordDate", normalizedDate),
                new LinqToDB.Data.DataParameter("createdAt", createdAtUtc));
            // The value is unused; it only satisfies the Task<TResult> signature that
            // WithRuntimeContextAsync requires.
            return 0;
        });
    }
}
