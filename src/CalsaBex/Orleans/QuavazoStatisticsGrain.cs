using CalsaBex.DomainServices;

namespace CalsaBex.Orleans;

/// <summary>
/// Writes Quavazo ledger snapshots into the public history, one row per UTC minute; a later
/// snapshot in the same minute replaces the earlier one.
/// </summary>
internal sealed class QuavazoStatisticsGrain(IQuavazoStatisticsRepository repository)
    : Grain, IQuavazoStatisticsGrain
{
    public Task RecordSnapshotAsync(QuavazoSnapshot snapshot, DateTime occurredAtUtc, string source)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        var occurred = occurredAtUtc.Kind == DateTimeKind.Local
            ? occurredAtUtc.ToUniversalTime()
            : DateTime.SpecifyKind(occurredAtUtc, DateTimeKind.Utc);
        var bucketMinuteUtc = new DateTime(
            occurred.Ticks - occurred.Ticks % TimeSpan.TicksPerMinute,
            DateTimeKind.Utc);

        // The snapshot carries the public pool only, so the total equals the public balance.
        return repository.UpsertSnapshotAsync(new QuavazoStatisticsSnapshotWriteModel
        {
            BucketMinuteUtc = bucketMinuteUtc,
            PublicBalance = snapshot.PublicBalance,
            TotalBalance = snapshot.PublicBalance,
            AccumulatedTotalBalance = snapshot.AccumulatedTotalBalance,
            UpdatedAtUtc = snapshot.UpdatedAtUtc ?? occurred,
            Source = source ?? string.Empty
        });
    }
}
