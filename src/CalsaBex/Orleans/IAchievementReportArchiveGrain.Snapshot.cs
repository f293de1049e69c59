/*
 * String-keyed grain that holds one achievement report archive snapshot, read with
 * GetSnapshotAsync and written with SetSnapshotAsync.
 */
using Orleans;

namespace CalsaBex.Orleans;

[Alias("PCode.Orleans.IAchievementReportArchiveGrain")]
public interface IAchievementReportArchiveGrain : IGrainWithStringKey, IResettableGrain
{
    [Alias("GetSnapshotAsync")]
    Task<AchievementReportArchiveSnapshot> GetSnapshotAsync();

    [Alias("SetSnapshotAsync")]
    Task SetSnapshotAsync(AchievementReportArchiveSnapshot snapshot);
}
