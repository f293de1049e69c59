using System;
using Volo.Abp.Application.Dtos;
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Token消费统计报告数据传输对象
/// </summary>
[GenerateSerializer]
[UseActivator]
public class TokenConsumptionReport
{
    /// <summary>
    /// 会话ID，用于标识本次对话
    /// </summary>
    [Id(0)]
    public string SessionId { get; set; } = null!;

    /// <summary>
    /// 输入Token总数
    /// </summary>
    [Id(1)]
    public int InputTokens { get; set; }

    /// <summary>
    /// 输出Token数
    /// </summary>
    [Id(2)]
    public int OutputTokens { get; set; }

    /// <summary>
    /// 时间戳
    /// </summary>
    [Id(3)]
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// 常规输入Token数
    /// </summary>
    [Id(4)]
    public int RegularInputTokens { get; set; }

    /// <summary>
    /// 缓存输入Token数
    /// </summary>
    [Id(5)]
    public int CacheInputTokens { get; set; }
}
