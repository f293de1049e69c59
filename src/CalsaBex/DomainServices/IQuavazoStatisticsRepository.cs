/*
 * Writes statistics snapshots by upsert, and reads public history by UTC bucket, either over a
 * bucket range or as the latest record at or before one bucket.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices
{
    public interface IQuavazoStatisticsRepository
    {
        Task UpsertSnapshotAsync(QuavazoStatisticsSnapshotWriteModel snapshot, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<QuavazoPublicHistoryRecord>> GetPublicHistoryAsync(DateTime startBucketUtc, DateTime endBucketUtc, CancellationToken cancellationToken = default);
        Task<QuavazoPublicHistoryRecord> GetLatestPublicHistoryAsync(DateTime atOrBeforeBucketUtc, CancellationToken cancellationToken = default);
    }
}
