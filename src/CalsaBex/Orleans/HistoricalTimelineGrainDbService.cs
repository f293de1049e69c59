/*
 * A domain service that the timeline grain resolves inside a unit of work. It passes batch writes
 * and the two read queries to the timeline repository along with the caller's cancellation token,
 * so all persistence happens within the unit of work that RunInUoWAsync opens.
 */
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

/// <summary>
/// 历史时间线 - Grain DB Service
/// 用户Grain操作数据库落库的DomainService，便于控制UoW
/// </summary>
[AutoConstructor]
internal partial class HistoricalTimelineGrainDbService:DomainService
{
    /// <summary>
    /// Assigned by the constructor that the AutoConstructor attribute generates.
    /// </summary>
    private readonly IHistoricalTimelineRepository _repository;
    
    /// <summary>
    /// Delegates through a private async wrapper to the repository's batch write; the grain uses
    /// the result's InsertedEventIds to decide which events to broadcast.
    /// </summary>
    internal Task<HistoricalTimelineBatchRecordResult> RecordBatchAsync(
        IReadOnlyCollection<HistoricalTimelineEventWriteModel> events,
        CancellationToken cancellationToken = default)
        => RecordBatchCoreAsync(events, cancellationToken);

    internal Task<HistoricalTimelineQueryResult> QueryAsync(
        HistoricalTimelineQuery query,
        CancellationToken cancellationToken = default)
        => _repository.QueryAsync(query, cancellationToken);

    internal Task<HistoricalTimelineDailyActivitySummary> QueryDailyActivitySummaryAsync(
        DateTime rangeStartUtc,
        DateTime rangeEndUtc,
        CancellationToken cancellationToken = default)
        => _repository.QueryDailyActivitySummaryAsync(rangeStartUtc, rangeEndUtc, cancellationToken);

    private async Task<HistoricalTimelineBatchRecordResult> RecordBatchCoreAsync(
        IReadOnlyCollection<HistoricalTimelineEventWriteModel> events,
        CancellationToken cancellationToken)
        => await _repository.RecordBatchAsync(events, cancellationToken);
}
