/*
 * Declares a hero history repository and a service that both record batches of events and answer
 * history queries. Only the repository can also purge legacy random events, returning an int.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices;

public interface IHeroHistoryRepository
{
    Task<HeroHistoryBatchRecordResult> RecordBatchAsync(
        IReadOnlyCollection<HeroHistoryEventWriteModel> events,
        CancellationToken cancellationToken = default);

    Task<int> PurgeLegacyRandomEventsAsync(CancellationToken cancellationToken = default);

    Task<HeroHistoryQueryResult> QueryAsync(
        HeroHistoryQuery query,
        CancellationToken cancellationToken = default);
}

public interface IHeroHistoryService
{
    /// <summary>
    /// Accepts any enumerable, while the repository method requires a read-only collection with a
    /// known count.
    /// </summary>
    Task<HeroHistoryBatchRecordResult> RecordBatchAsync(
        IEnumerable<HeroHistoryEventWriteModel> events,
        CancellationToken cancellationToken = default);

    Task<HeroHistoryQueryResult> QueryAsync(
        HeroHistoryQuery query,
        CancellationToken cancellationToken = default);
}
