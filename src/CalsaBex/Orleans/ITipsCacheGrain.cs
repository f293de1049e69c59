using Orleans;
using Orleans.Concurrency;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain 接口：Tips 缓存
/// </summary>
[Alias("PCode.Orleans.ITipsCacheGrain")]
public interface ITipsCacheGrain : IGrainWithStringKey
{
    /// <summary>
    /// 获取当前 locale 的 Tips
    /// </summary>
    [Alias("GetTipsAsync")]
    [AlwaysInterleave]
    Task<TipsResponseDto> GetTipsAsync(string locale);

    /// <summary>
    /// 主动刷新缓存
    /// </summary>
    [Alias("RefreshAsync")]
    Task RefreshAsync();
}
