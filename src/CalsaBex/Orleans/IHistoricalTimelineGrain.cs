/*
 * Declares a string-keyed grain contract for recording historical timeline events, one at a time
 * or in batches, for querying them, and for flushing them explicitly.
 */
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans;

/// <summary>
/// Targeted persistence lane for high-cardinality execution/deployment observations.
/// </summary>
[Alias("CalsaBex.Orleans.IHistoricalTimelineGrain")]
public interface IHistoricalTimelineGrain : IGrainWithStringKey
{
    /// <summary>
    /// Single and batch recording both return the same batch result type.
    /// </summary>
    [AlwaysInterleave]
    [Alias("RecordAsync")]
    Task<HistoricalTimelineBatchRecordResult> RecordAsync(HistoricalTimelineEventWriteModel timelineEvent);

    [AlwaysInterleave]
    [Alias("RecordBatchAsync")]
    Task<HistoricalTimelineBatchRecordResult> RecordBatchAsync(List<HistoricalTimelineEventWriteModel> timelineEvents);

    [AlwaysInterleave]
    [Alias("QueryAsync")]
    Task<HistoricalTimelineQueryResult> QueryAsync(HistoricalTimelineQuery query);

    /// <summary>
    /// Both range bounds are UTC DateTime values.
    /// </summary>
    [AlwaysInterleave]
    [Alias("QueryDailyActivitySummaryAsync")]
    Task<HistoricalTimelineDailyActivitySummary> QueryDailyActivitySummaryAsync(
        DateTime rangeStartUtc,
        DateTime rangeEndUtc);

    /// <summary>
    /// Unlike the other four methods, FlushAsync is not marked AlwaysInterleave.
    /// </summary>
    [Alias("FlushAsync")]
    Task FlushAsync();
}
