/*
 * Declares a string-keyed Orleans grain contract for batched hero history events and snapshots.
 */
using Orleans;
using Orleans.Concurrency;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans
{
    [Alias("CalsaBex.Orleans.IHeroHistoryGrain")]
    public interface IHeroHistoryGrain : IGrainWithStringKey
    {
        [Alias("EnqueueBatchAsync")]
        [AlwaysInterleave]
        Task<HeroHistoryBatchRecordResult> EnqueueBatchAsync(
            List<HeroHistoryEventWriteModel> events);

        [Alias("GetStatusBarHistorySnapshotAsync")]
        [AlwaysInterleave]
        Task<HeroStatusBarHistorySnapshot> GetStatusBarHistorySnapshotAsync(int limit);

        [Alias("FlushAsync")]
        Task FlushAsync();
    }
}
