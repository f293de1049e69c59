using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

/// <summary>
/// AgentCLI 監視データを集約提供する Orleans Grain。要求ごとに CLI を呼び出さず、キャッシュ経由で返す。
/// </summary>
[Alias("PCode.Orleans.IAgentCliHealthMonitorGrain")]
public interface IAgentCliHealthMonitorGrain : IGrainWithStringKey
{
    /// <summary>
    /// キャッシュ上の最新 AgentCLI 監視結果を返す。要求起点のリフレッシュは起動しない。
    ///
    /// <see cref="AlwaysInterleaveAttribute"/> により、リフレッシュ中であってもブロックされずに応答できる。
    /// </summary>
    [Alias("GetLatestSnapshotAsync")]
    [AlwaysInterleave]
    Task<CalsaBex.Application.Contracts.Dto.AgentCliMonitoringChannelDto> GetLatestSnapshotAsync();

    /// <summary>
    /// 即時 1 回のリフレッシュを起動する。
    /// </summary>
    [Alias("TriggerRefreshAsync")]
    Task TriggerRefreshAsync(string? reason = null);
}
