/*
 * Orleans contract where sessions report activity and failures as one-way calls that reporters do
 * not wait on, and a summary can be read while those reports run.
 */
using CalsaBex.Models;
using System;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

[Alias("CalsaBex.Orleans.ISessionActivityAggregateGrain")]
public interface ISessionActivityAggregateGrain : IGrainWithStringKey
{
    [Alias("ReportSessionAsync")]
    [OneWay]
    Task ReportSessionAsync(SessionActivityReport report);

    [Alias("ReportFailureAsync")]
    [OneWay]
    Task ReportFailureAsync(SessionId sessionId, DateTime occurredAt);

    [Alias("GetSummaryAsync")]
    [AlwaysInterleave]
    Task<SessionActivitySummaryUpdatedDto> GetSummaryAsync();
}
