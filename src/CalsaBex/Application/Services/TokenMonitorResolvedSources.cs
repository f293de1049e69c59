using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Selected usage source. A non-null PresetStatus marks a configured
/// disablement and no in-process executor should run for this slot.
/// </summary>
public sealed record TokenMonitorUsageChoice(
    TokenMonitorUsageSource? Source,
    TokenMonitorUsageStatus? PresetStatus);

/// <summary>
/// Selected quota source with the same preset contract as usage.
/// </summary>
public sealed record TokenMonitorQuotaChoice(
    TokenMonitorQuotaSource? Source,
    TokenMonitorUsageStatus? PresetStatus);

/// <summary>
/// Complete source choice.
/// </summary>
public sealed record TokenMonitorResolvedSources(
    TokenMonitorUsageChoice Usage,
    TokenMonitorQuotaChoice Quota);
