using Orleans;
using Orleans.Concurrency;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// Token吞吐量统计Grain接口
/// </summary>
[Alias("PCode.Orleans.ITokenThroughputStatisticsGrain")]
public interface ITokenThroughputStatisticsGrain : IGrainWithStringKey
{
    /// <summary>
    /// 记录Token消耗统计
    /// </summary>
    [OneWay]
    [Alias("ReportTokenConsumptionAsync")]
    Task ReportTokenConsumptionAsync(TokenConsumptionReport report);

    /// <summary>
    /// 获取当前吞吐量
    /// </summary>
    [Alias("GetCurrentThroughputAsync")]
    [AlwaysInterleave]
    Task<TokenThroughputDto> GetCurrentThroughputAsync();

    /// <summary>
    /// 获取会话吞吐量
    /// </summary>
    [Alias("GetSessionThroughputAsync")]
    [AlwaysInterleave]
    Task<TokenThroughputDto> GetSessionThroughputAsync(string sessionId);

    /// <summary>
    /// 获取历史吞吐量记录
    /// </summary>
    [Alias("GetHistoryAsync")]
    [AlwaysInterleave]
    Task<List<TokenThroughputSnapshot>> GetHistoryAsync(int minutes = 30);
}
