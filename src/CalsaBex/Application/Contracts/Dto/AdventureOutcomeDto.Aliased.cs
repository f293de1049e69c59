using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Chat 层冒险领奖元数据。
/// 业务侧只携带结构化结果和文本参数，用户可见中英文由 RadiusOps lang.json 决定。
/// </summary>
[Alias("CalsaBex.Application.Contracts.Dto.AdventureOutcomeDto")]
[GenerateSerializer]
public class AdventureOutcomeDto
{
    /// <summary>产生本次冒险的插件标识。</summary>
    [Id(0)]
    public string PluginId { get; set; } = string.Empty;
    /// <summary>产生本次冒险的剧本标识。</summary>
    [Id(1)]
    public string PlaylistId { get; set; } = string.Empty;
    /// <summary>产生本次冒险的结果变体标识。</summary>
    [Id(2)]
    public string OutcomeFlavorId { get; set; } = string.Empty;
    /// <summary>最终结果档位，例如 success / failure / critical。</summary>
    [Id(3)]
    public string ResultTier { get; set; } = string.Empty;
    /// <summary>RadiusOps 用户可见文案 key。</summary>
    [Id(4)]
    public string CompletionKey { get; set; } = string.Empty;
    /// <summary>当 CompletionKey 不存在时的回退文案。</summary>
    [Id(5)]
    public string FallbackCompletion { get; set; } = string.Empty;
    /// <summary>领奖后实际获得的经验值。</summary>
    [Id(6)]
    public long XpDelta { get; set; }
    /// <summary>插件请求的经验值，剧本可经过校验/反作弊等步骤。</summary>
    [Id(7)]
    public long RequestedXpDelta { get; set; }
    /// <summary>冒险过程总分，用于详情和结果卡展示。</summary>
    [Id(8)]
    public int ScoreTotal { get; set; }
    /// <summary>本次冒险耗时秒数。</summary>
    [Id(9)]
    public int DurationSeconds { get; set; }
    /// <summary>经验是否被等级下限校验调整过。</summary>
    [Id(10)]
    public bool WasClampedToLevelFloor { get; set; }
    /// <summary>lang.json 占位符参数，用于 {Xp}/{Tries}/{Solution} 等展示。</summary>
    [Id(11)]
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>领奖后快像里的当前等级。</summary>
    [Id(12)]
    public int? CurrentLevel { get; set; }
    /// <summary>当前等级起点经验。</summary>
    [Id(13)]
    public long? CurrentLevelStartExperience { get; set; }
    /// <summary>下一等级所需总经验。</summary>
    [Id(14)]
    public long? NextLevelExperience { get; set; }
    /// <summary>领奖后的累计总经验，用于结果卡/检视页立即刷新。</summary>
    [Id(15)]
    public long? TotalExperienceAfter { get; set; }
    /// <summary>距离下一等级还差多少经验。</summary>
    [Id(16)]
    public long? RemainingExperienceToNextLevel { get; set; }
}
