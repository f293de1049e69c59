using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// 全局成就定义数据。
/// </summary>
[GenerateSerializer]
public sealed record GlobalAchievementDefinition
{
    /// <summary>
    /// 当前成就级别编码。
    /// </summary>
    [Id(0)]
    public string AchievementType { get; set; } = null!;

    /// <summary>
    /// 展示层稳定分组键。
    /// </summary>
    [Id(1)]
    public string GroupKey { get; set; } = null!;

    /// <summary>
    /// 展示层稳定分类键。
    /// </summary>
    [Id(2)]
    public string CategoryKey { get; set; } = null!;

    /// <summary>
    /// 当前成就级别的稳定名称键。
    /// </summary>
    [Id(3)]
    public string NameKey { get; set; } = null!;

    /// <summary>
    /// 当前成就级别的稳定来源提示键。
    /// </summary>
    [Id(4)]
    public string SourceHintKey { get; set; } = null!;

    /// <summary>
    /// 是否属于轻量引导成就。
    /// </summary>
    [Id(5)]
    public bool IsFirstExperience { get; set; }
}
