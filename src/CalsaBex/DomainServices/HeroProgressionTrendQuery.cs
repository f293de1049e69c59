using CalsaBex.Models;

namespace CalsaBex.DomainServices;

/// <summary>
/// 查询英雄成长趋势。
/// </summary>
public sealed class HeroProgressionTrendQuery
{
    /// <summary>
    /// 获取或设置英雄标识。
    /// </summary>
    public string HeroId { get; set; } = string.Empty;

    /// <summary>
    /// 获取或设置趋势粒度。
    /// </summary>
    public HeroProgressionTrendGranularity Granularity { get; set; } = HeroProgressionTrendGranularity.Day;

    /// <summary>
    /// 获取或设置范围数量。
    /// </summary>
    public int RangeCount { get; set; } = 30;

    /// <summary>
    /// 获取或设置来源过滤器。
    /// </summary>
    public HeroProgressionSourceType? FilterSourceType { get; set; }

    /// <summary>
    /// 获取或设置是否使用上海自然日。
    /// </summary>
    public bool UseShanghaiNaturalDay { get; set; }
}
