/*
 * Timeline store with three paths: batched event writes, filtered queries, and a daily activity
 * summary over a UTC window.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 历史年表仓储抽象。
    /// </summary>
    public interface IHistoricalTimelineRepository
    {
        /// <summary>
        /// Events are written together as one read-only collection, and the outcome comes back as a
        /// single batch result.
        /// </summary>
        Task<HistoricalTimelineBatchRecordResult> RecordBatchAsync(
            IReadOnlyCollection<HistoricalTimelineEventWriteModel> events,
            CancellationToken cancellationToken = default);

        Task<HistoricalTimelineQueryResult> QueryAsync(
            HistoricalTimelineQuery query,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The summary covers the window from rangeStartUtc to rangeEndUtc instead of taking a
        /// general query object.
        /// </summary>
        Task<HistoricalTimelineDailyActivitySummary> QueryDailyActivitySummaryAsync(
            DateTime rangeStartUtc,
            DateTime rangeEndUtc,
            CancellationToken cancellationToken = default);
    }
}
