using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Only successful quota transport owns fresh provenance. Preserve failed or
/// indeterminate quota status instead of fabricating CCS provenance.
/// </summary>
public sealed record TokenMonitorQuotaReadResult(
    TokenMonitorUsageStatus Status,
    TokenMonitorQuotaSource Source,
    TokenMonitorFailureReason? FailureReason = null,
    TokenMonitorLimitsDto? Limits = null);
