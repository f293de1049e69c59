using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Token 监控历史采样存储 Grain 接口
/// </summary>
[Alias("PCode.Orleans.ITokenMonitorHistoryGrain")]
public interface ITokenMonitorHistoryGrain : IGrainWithStringKey
{
    /// <summary>
    /// 记录监控采样
    /// </summary>
    [Alias("RecordAsync")]
    Task RecordAsync(TokenMonitorHistorySampleRecord sample);
}
