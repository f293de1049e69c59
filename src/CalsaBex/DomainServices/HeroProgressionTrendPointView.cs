using CalsaBex.Models;

namespace CalsaBex.DomainServices;

/// <summary>
/// 英雄成长趋势点视图。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HeroProgressionTrendPointView")]
public sealed class HeroProgressionTrendPointView
{
    /// <summary>
    /// 获取或设置趋势粒度。
    /// </summary>
    [Id(0)] public HeroProgressionTrendGranularity Granularity { get; set; }

    /// <summary>
    /// 获取或设置世界分桶起点。
    /// </summary>
    [Id(1)] public DateTime PeriodStartUtc { get; set; }

    /// <summary>
    /// 获取或设置世界分桶终点。
    /// </summary>
    [Id(2)] public DateTime PeriodEndExclusiveUtc { get; set; }

    /// <summary>
    /// 获取或设置上海自然日起点。
    /// </summary>
    [Id(3)] public DateOnly ShanghaiNaturalDayStart { get; set; }

    /// <summary>
    /// 获取或设置上海自然日终点（日期语义）。
    /// </summary>
    [Id(4)] public DateOnly ShanghaiNaturalDayEndInclusiveDate { get; set; }

    /// <summary>
    /// 获取或设置经验增益。
    /// </summary>
    [Id(5)] public long ExperienceGain { get; set; }
}
