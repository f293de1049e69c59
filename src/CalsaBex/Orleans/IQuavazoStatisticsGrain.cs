namespace CalsaBex.Orleans;

/// <summary>
/// Aggregation of Quavazo ledger snapshots for statistics.
/// </summary>
[Alias("CalsaBex.Orleans.IQuavazoStatisticsGrain")]
public interface IQuavazoStatisticsGrain : IGrainWithStringKey
{
    /// <summary>
    /// Records one ledger snapshot together with the time it happened and the source that reported
    /// it.
    /// </summary>
    [Alias("RecordSnapshotAsync")]
    Task RecordSnapshotAsync(QuavazoSnapshot snapshot, DateTime occurredAtUtc, string source);
}
