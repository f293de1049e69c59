/*
 * Per-minute balance records keyed by a UTC minute bucket: a write model for snapshots and a
 * public history row of the same shape, where Balance takes the place of PublicBalance.
 */
using System;

namespace CalsaBex.DomainServices;

public sealed class QuavazoStatisticsSnapshotWriteModel
{
    public DateTime BucketMinuteUtc { get; set; }

    public long PublicBalance { get; set; }

    public long TotalBalance { get; set; }

    public long AccumulatedTotalBalance { get; set; }

    public DateTime UpdatedAtUtc { get; set; }

    public string Source { get; set; } = string.Empty;
}

public sealed class QuavazoPublicHistoryRecord
{
    public DateTime BucketMinuteUtc { get; set; }

    /// <summary>
    /// Carries the public balance under a different name than PublicBalance in the write model, so
    /// copying between the two types must map this field by hand.
    /// </summary>
    public long Balance { get; set; }

    public long TotalBalance { get; set; }

    public long AccumulatedTotalBalance { get; set; }

    public DateTime UpdatedAtUtc { get; set; }

    public string Source { get; set; } = string.Empty;
}
