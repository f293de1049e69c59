/*
 * Stores and reads per-minute balance snapshots in the SQLite history table. Each method opens its
 * own LinqToDB connection from the factory and disposes it when the method ends, so no connection
 * is shared between calls. Writes go through insert-or-replace on the minute bucket, and reads
 * turn rows into records with their times marked UTC.
 */
using LinqToDB;
using LinqToDB.Async;
using CalsaBex.DomainServices;
using CalsaBex.QuavazoStatistics.Infrastructure;

namespace CalsaBex.QuavazoStatistics.Repositories;

public class SqliteQuavazoStatisticsRepository(QuavazoStatisticsConnectionFactory connectionFactory) : IQuavazoStatisticsRepository
{
    public async Task UpsertSnapshotAsync(QuavazoStatisticsSnapshotWriteModel snapshot, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        await using var db = await connectionFactory.CreateAsync(cancellationToken);
        // InsertOrReplace keys on the BucketMinuteUtc primary key, so a second write for 10:05
        // overwrites the first. PublicBalance lands in the Balance column, and a null Source
        // becomes empty to satisfy NOT NULL.
        await db.InsertOrReplaceAsync(new QuavazoPublicHistoryRow
        {
            BucketMinuteUtc = snapshot.BucketMinuteUtc,
            Balance = snapshot.PublicBalance,
            TotalBalance = snapshot.TotalBalance,
            AccumulatedTotalBalance = snapshot.AccumulatedTotalBalance,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            Source = snapshot.Source ?? string.Empty
        }, token: cancellationToken);
    }

    /// <summary>
    /// Both bounds are inclusive; the records come back oldest bucket first.
    /// </summary>
    public async Task<IReadOnlyList<QuavazoPublicHistoryRecord>> GetPublicHistoryAsync(DateTime startBucketUtc, DateTime endBucketUtc, CancellationToken cancellationToken = default)
    {
        await using var db = await connectionFactory.CreateAsync(cancellationToken);
        // With start 10:00 and end 10:02, rows at 10:00, 10:01 and 10:02 are returned; minutes
        // that have no row are absent and are not filled in.
        var rows = await db.GetTable<QuavazoPublicHistoryRow>()
            .Where(row => row.BucketMinuteUtc >= startBucketUtc && row.BucketMinuteUtc <= endBucketUtc)
            .OrderBy(row => row.BucketMinuteUtc)
            .ToListAsync(cancellationToken);
        return rows.Select(ToRecord).ToList();
    }

    /// <summary>
    /// Null when no bucket lies at or before the given time.
    /// </summary>
    public async Task<QuavazoPublicHistoryRecord> GetLatestPublicHistoryAsync(DateTime atOrBeforeBucketUtc, CancellationToken cancellationToken = default)
    {
        await using var db = await connectionFactory.CreateAsync(cancellationToken);
        // Descending order with FirstOrDefault picks the newest bucket not after the bound. For
        // example, it returns 10:03 when asked for 10:04 and no row exists at 10:04.
        var row = await db.GetTable<QuavazoPublicHistoryRow>()
            .Where(item => item.BucketMinuteUtc <= atOrBeforeBucketUtc)
            .OrderByDescending(item => item.BucketMinuteUtc)
            .FirstOrDefaultAsync(cancellationToken);
        return row is null ? null! : ToRecord(row);
    }

    /// <summary>
    /// SQLite keeps no kind with a stored time, so times read back are marked UTC as written.
    /// </summary>
    private static QuavazoPublicHistoryRecord ToRecord(QuavazoPublicHistoryRow row) => new()
    {
        BucketMinuteUtc = DateTime.SpecifyKind(row.BucketMinuteUtc, DateTimeKind.Utc),
        Balance = row.Balance,
        TotalBalance = row.TotalBalance,
        AccumulatedTotalBalance = row.AccumulatedTotalBalance,
        UpdatedAtUtc = DateTime.SpecifyKind(row.UpdatedAtUtc, DateTimeKind.Utc),
        Source = row.Source
    };
}
