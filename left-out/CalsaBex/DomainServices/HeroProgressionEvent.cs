using System.Collections.Generic;

namespace CalsaBex.DomainServices;

/// <summary>
/// 英雄成长事件。
/// </summary>
[GenerateSerializer]
public sealed class HeroProgressionEvent
{
    /// <summary>
    /// 获取英雄标识。
    /// </summary>
    [Id(0)] public string HeroId { get; init; } = string.Empty;

    /// <summary>
    /// 获取执行消息标识。
    /// </summary>
    [Id(1)] public string ExecutionMessageId { get; init; } = string.Empty;

    /// <summary>
    /// 获取完成时间（UTC）。
    /// </summary>
    [Id(2)] public DateTime CompletedAtUtc { get; init; }

    /// <summary>
    /// 获取工具调用次数。
    /// </summary>
    [Id(3)] public int ToolCallCount { get; init; }

    /// <summary>
    /// 获取总令牌数。
    /// </summary>
    [Id(4)] public long TotalTokens { get; init; }

    /// <summary>
    /// 获取基础经验。
    /// </summary>
    [Id(5)] public long BaseExperience { get; init; }

    /// <summary>
    /// 获取工具经验。
    /// </summary>
    [Id(6)] public long ToolExperience { get; init; }

    /// <summary>
    /// 获取令牌经验。
    /// </summary>
    [Id(7)] public long TokenExperience { get; init; }

    /// <summary>
    /// 获取实际发放的经验。
    /// </summary>
    [Id(8)] public long GrantedExperience { get; init; }

    /// <summary>
    /// 获取发放的原始经验。
    /// </summary>
    [Id(9)] public long GrantedRawExperience { get; init; }

    /// <summary>
    /// 获取来源类型。
    /// </summary>
    [Id(10)] public HeroProgressionSourceType SourceType { get; init; }

    /// <summary>
    /// 获取来源标识。
    /// </summary>
    [Id(11)] public string SourceIdentity { get; init; } = string.Empty;

    /// <summary>
    /// 获取消耗的能量。
    /// </summary>
    [Id(12)] public long? ConsumedPowerM { get; init; }

    /// <summary>
    /// 获取冒险运行标识。
    /// </summary>
    [Id(13)] public string? AdventureRunId { get; init; }

    /// <summary>
    /// 获取冒险插件标识。
    /// </summary>
    [Id(14)] public string? AdventurePluginId { get; init; }

    /// <summary>
    /// 获取冒险场景标识。
    /// </summary>
    [Id(15)] public string? AdventureSceneId { get; init; }

    /// <summary>
    /// 获取冒险结局风味标识。
    /// </summary>
    [Id(16)] public string? AdventureOutcomeFlavorId { get; init; }

    /// <summary>
    /// 获取冒险结果等级。
    /// </summary>
    [Id(17)] public string? AdventureResultTier { get; init; }

    /// <summary>
    /// 获取冒险完成键。
    /// </summary>
    [Id(18)] public string? AdventureCompletionKey { get; init; }

    /// <summary>
    /// 获取冒险文本参数。
    /// </summary>
    [Id(19)] public Dictionary<string, string>? AdventureTextArgs { get; init; }
}
