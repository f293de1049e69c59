using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// 用户积分基础 Grain。
/// </summary>
[Alias("PCode.Orleans.IUserPointsGrain")]
public interface IUserPointsGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// 读取当前积分快照。
    /// </summary>
    [Alias("GetSnapshotAsync")]
    Task<UserPointsSnapshot> GetSnapshotAsync();

    /// <summary>
    /// 批量应用积分事件。
    /// </summary>
    [Alias("ApplyBatchAsync")]
    Task<UserPointsBatchResult> ApplyBatchAsync(UserPointsBatchRequest request);
}
