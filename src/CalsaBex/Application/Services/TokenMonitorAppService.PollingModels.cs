/*
 * Declares immutable records for token-monitor polling results: a page of history samples with an
 * optional continuation token, and one usage-window data point.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

public sealed record TokenMonitorHistoryQueryResult(
    IReadOnlyList<TokenMonitorHistorySampleRecord> Samples,
    string? NextPageToken);

/// <summary>
/// QuotaSource defaults to null, so construction can omit it as the last positional argument.
/// </summary>
public sealed record TokenMonitorWindowSeriesPoint(
    string Provider,
    string Kind,
    DateTimeOffset ObservedAtUtc,
    double UsedPercent,
    DateTimeOffset? ResetsAtUtc,
    TokenMonitorQuotaSource? QuotaSource = null);
