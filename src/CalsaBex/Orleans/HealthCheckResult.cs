using Orleans;
namespace CalsaBex.Orleans;

/// <summary>
/// Provider 健康检查结果
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.HealthCheckResult")]
public class HealthCheckResult
{
    /// <summary>
    /// 是否健康
    /// </summary>
    [Id(0)]
    public required bool IsHealthy { get; set; }

    /// <summary>
    /// 结果消息
    /// </summary>
    [Id(1)]
    public string? Message { get; set; }

    /// <summary>
    /// 检查时间戳
    /// </summary>
    [Id(2)]
    public required DateTime Timestamp { get; set; }

    /// <summary>
    /// 验证模式：connectivity 或 functional
    /// </summary>
    [Id(3)]
    public string ValidationMode { get; set; } = "connectivity";

    /// <summary>
    /// 实际检查的模型，仅 functional 模式返回
    /// </summary>
    [Id(4)]
    public string? CheckedModel { get; set; }

    /// <summary>
    /// 功能验证是否通过，仅 functional 模式返回
    /// </summary>
    [Id(5)]
    public bool? ValidationPassed { get; set; }

    /// <summary>
    /// 预期响应，仅 functional 模式返回
    /// </summary>
    [Id(6)]
    public string? ExpectedResponse { get; set; }

    /// <summary>
    /// 实际响应，仅 functional 模式返回
    /// </summary>
    [Id(7)]
    public string? ActualResponse { get; set; }

    /// <summary>
    /// 归一化后的响应，仅 functional 模式返回
    /// </summary>
    [Id(8)]
    public string? NormalizedResponse { get; set; }
}
