/*
 * Holds one token usage read outcome: a required status, with every other field defaulting to
 * null, or None for the source.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public sealed record TokenMonitorUsageReadResult(
    TokenMonitorUsageStatus Status,
    string? DateKey = null,
    long? TotalTokens = null,
    decimal? CostUsd = null,
    TokenMonitorUsageSource Source = TokenMonitorUsageSource.None,
    TokenMonitorFailureReason? FailureReason = null,
    TokenMonitorLimitsDto? Limits = null,
    TokenMonitorPeriodsDto? Periods = null);
