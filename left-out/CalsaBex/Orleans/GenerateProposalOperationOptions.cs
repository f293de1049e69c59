using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// 提案生成附加选项。
/// </summary>
[GenerateSerializer]
public class GenerateProposalOperationOptions
{
    /// <summary>
    /// 指定用于本次生成的英雄标识。
    /// </summary>
    [Id(0)]
    public string? HeroId { get; init; }

    /// <summary>
    /// 本轮规划方向列表。
    /// </summary>
    [Id(1)]
    public IReadOnlyList<PlanningDirectionOptionDto>? PlanningDirections { get; init; }

    /// <summary>
    /// 指示是否使用项目配置中保存的规划方向。
    /// </summary>
    [Id(2)]
    public bool UseConfiguredPlanningDirections { get; init; }

    /// <summary>
    /// 是否启用探索模式。
    /// </summary>
    [Id(3)]
    public bool? EnableExploreMode { get; init; }

    /// <summary>
    /// 是否在生成后继续触发草稿生成。
    /// </summary>
    [Id(4)]
    public bool RequireDrafting { get; init; }

    /// <summary>
    /// 提案文档写入内容语言。
    /// </summary>
    [Id(7)]
    public string? ProposalContentLanguage { get; init; }
}
