using Orleans;
namespace CalsaBex.Orleans;

/// <summary>
/// 并发检查结果
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ConcurrencyCheckResult")]
public record ConcurrencyCheckResult
{
    /// <summary>
    /// 是否允许继续执行
    /// </summary>
    [Id(0)]
    public bool Allowed { get; init; }

    /// <summary>
    /// 当前并发数
    /// </summary>
    [Id(1)]
    public int CurrentActiveCount { get; init; }

    /// <summary>
    /// 最大并发限制
    /// </summary>
    [Id(2)]
    public int MaxLimit { get; init; }

    /// <summary>
    /// 拒绝原因（如果不允许）
    /// </summary>
    [Id(3)]
    public string? Reason { get; init; }
}
