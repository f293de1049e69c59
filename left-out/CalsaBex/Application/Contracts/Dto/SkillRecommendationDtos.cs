using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 技能组件推荐生成请求
/// </summary>
[GenerateSerializer]
public class GenerateSkillRecommendationsRequestDto
{
    /// <summary>
    /// 输出文案语言（如 zh-CN/en-US）
    /// </summary>
    [Id(0)]
    [StringLength(32)]
    public string? Locale { get; set; }

    /// <summary>
    /// 查询关键词数量提示
    /// </summary>
    [Id(1)]
    public int? QueryCountHint { get; set; }

    /// <summary>
    /// 最大推荐数量
    /// </summary>
    [Id(2)]
    public int? MaxRecommendationCount { get; set; }

    /// <summary>
    /// 人工选择的主控英雄 ID（如 wukong）
    /// </summary>
    [Id(3)]
    [StringLength(64)]
    public string? SearchHeroId { get; set; }

    /// <summary>
    /// 人工选择的排位英雄 ID（如 nezha）
    /// </summary>
    [Id(4)]
    [StringLength(64)]
    public string? RankingHeroId { get; set; }
}

/// <summary>
/// 技能组件推荐响应
/// </summary>
[GenerateSerializer]
public class SkillRecommendationResponseDto
{
    /// <summary>
    /// 生成时间（UTC）
    /// </summary>
    [Id(0)]
    public DateTime GeneratedAtUtc { get; set; }

    /// <summary>
    /// 生效语言
    /// </summary>
    [Id(1)]
    public string Locale { get; set; } = "zh-CN";

    /// <summary>
    /// 实际查询词集合
    /// </summary>
    [Id(2)]
    public List<string> SearchQueries { get; set; } = [];

    /// <summary>
    /// 推荐结果列表
    /// </summary>
    [Id(3)]
    public List<SkillRecommendationItemDto> Items { get; set; } = [];

    /// <summary>
    /// 非阻断式警告
    /// </summary>
    [Id(4)]
    public List<string> Warnings { get; set; } = [];

    /// <summary>
    /// 是否存在部分上下文失败
    /// </summary>
    [Id(5)]
    public bool HasPartialContextFailures { get; set; }

    /// <summary>
    /// 实际参与分析的项目数量
    /// </summary>
    [Id(6)]
    public int ExploredProjectCount { get; set; }

    /// <summary>
    /// 实际参与分析的仓库数量
    /// </summary>
    [Id(7)]
    public int ExploredRepositoryCount { get; set; }

    /// <summary>
    /// 本次排序所使用的候选组件数量
    /// </summary>
    [Id(8)]
    public int CandidateCount { get; set; }

    /// <summary>
    /// 本次实际采用的主控英雄（优先使用请求覆盖，其次项目统计）
    /// </summary>
    [Id(9)]
    public SkillRecommendationHeroSummaryDto? EffectiveSearchHero { get; set; }

    /// <summary>
    /// 本次实际采用的排位英雄（优先使用请求覆盖，其次项目统计）
    /// </summary>
    [Id(10)]
    public SkillRecommendationHeroSummaryDto? EffectiveRankingHero { get; set; }
}
