using Orleans;

namespace CalsaBex.DomainServices;

/// <summary>
/// 实时英雄榜卡片读接口：用于 Dashboard 广场与 SignalR 推送的最小画像。
/// </summary>
[GenerateSerializer]
public sealed class HeroRealtimeDashboardCard
{
    /// <summary>
    /// 英雄 ID（正式英雄ID，如 cmd / requirement-proposal）。
    /// </summary>
    [Id(0)]
    public required string HeroId { get; init; }

    /// <summary>
    /// 英雄称号（前端主展示名）。
    /// </summary>
    [Id(1)]
    public required string HeroName { get; init; }

    /// <summary>
    /// 动态英雄图标；可为空（前端按名称回退 emoji）。
    /// </summary>
    [Id(2)]
    public string? HeroIcon { get; init; }

    /// <summary>
    /// 英雄职责类型（executorType）。
    /// </summary>
    [Id(3)]
    public required string ExecutorType { get; init; }

    /// <summary>
    /// 榜序（1..8），组内按该稳定字段排序。
    /// </summary>
    [Id(4)]
    public int Rank { get; init; }

    /// <summary>
    /// 实时状态：idle | generating。
    /// </summary>
    [Id(5)]
    public required string Status { get; init; }

    /// <summary>
    /// Grade 名称（如 E / D / C / B / A / S）。
    /// </summary>
    [Id(6)]
    public required string Grade { get; init; }
}
