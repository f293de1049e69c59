/*
 * Orleans-serializable snapshot of concurrency. It holds the active count and limits, the active
 * sessions, the source and metadata of the effective limit, the overclock timing and eligibility,
 * and guidance flags. Each member's Id fixes its serialized slot.
 */
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 并发状态数据传输对象
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.ConcurrencyStatusDto")]
public class ConcurrencyStatusDto
{
    /// <summary>
    /// 当前活跃的Agent CLI数量
    /// </summary>
    [Id(0)]
    public int CurrentActiveCount { get; set; }

    /// <summary>
    /// 最大并发限制
    /// </summary>
    [Id(1)]
    public int MaxConcurrentLimit { get; set; }

    /// <summary>
    /// 是否有授权
    /// </summary>
    [Id(2)]
    public bool HasLicense { get; set; }

    /// <summary>
    /// 当前活跃的会话列表
    /// </summary>
    [Id(3)]
    public List<SessionSummaryDto> ActiveSessions { get; set; } = new();

    /// <summary>
    /// Names the source of the effective limit. It is nullable, and the metadata entries below
    /// describe it.
    /// </summary>
    [Id(4)]
    public string? EffectiveConcurrencySource { get; set; }

    /// <summary>
    /// Starts empty rather than null. Values may be null, so readers must handle missing metadata
    /// values.
    /// </summary>
    [Id(5)]
    public Dictionary<string, string?> EffectiveConcurrencyMetadata { get; set; } = new();

    [Id(6)]
    public int BaseConcurrentLimit { get; set; }

    /// <summary>
    /// Stored separately from BaseConcurrentLimit. This type does not compute one from the other or
    /// from the overclock fields.
    /// </summary>
    [Id(7)]
    public int EffectiveConcurrentLimit { get; set; }

    [Id(8)]
    public bool IsOverclockActive { get; set; }

    [Id(9)]
    public int OverclockBoostAmount { get; set; }

    [Id(10)]
    public DateTime? OverclockActiveUntilUtc { get; set; }

    [Id(11)]
    public DateTime? OverclockCooldownUntilUtc { get; set; }

    [Id(12)]
    public int OverclockTotalCount { get; set; }

    [Id(13)]
    public bool CanTriggerOverclock { get; set; }

    /// <summary>
    /// Reason code that goes with CanTriggerOverclock; it is nullable.
    /// </summary>
    [Id(14)]
    public string? OverclockDisabledReasonCode { get; set; }

    [Id(15)]
    public bool ShowTurboEngineGuidance { get; set; }

    [Id(16)]
    public string? TurboEngineGuidanceProductKey { get; set; }

    [Id(17)]
    public string? TurboEngineGuidanceProductType { get; set; }
}
