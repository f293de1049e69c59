/*
 * Describes a balance history for a hero battle report. It holds an optional UTC time range split
 * into buckets of BucketMinutes, the current balance figures, a net change and the PublicSeries
 * list of points.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportQuavazoDto
{
    [Id(0)] public DateTime? RangeStartUtc { get; set; }
    [Id(1)] public DateTime? RangeEndUtc { get; set; }
    [Id(2)] public int BucketMinutes { get; set; }
    /// <summary>
    /// HasFilledGaps and HasRecordedHistory are two separate flags, and each point in PublicSeries
    /// also carries its own IsFilled flag.
    /// </summary>
    [Id(3)] public bool HasFilledGaps { get; set; }
    [Id(4)] public bool HasRecordedHistory { get; set; }
    [Id(5)] public long CurrentPublicBalance { get; set; }
    [Id(6)] public long CurrentTotalBalance { get; set; }
    [Id(7)] public long CurrentAccumulatedTotalBalance { get; set; }
    [Id(8)] public long NetChange { get; set; }
    [Id(9)] public DateTime? LastUpdatedAtUtc { get; set; }
    [Id(10)] public List<HeroBattleReportQuavazoPointDto> PublicSeries { get; set; } = [];
}
