/*
 * One bucket of the Quavazo balance series, keyed by BucketMinuteUtc, with three balance figures
 * and an IsFilled flag.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportQuavazoPointDto
{
    [Id(0)] public DateTime BucketMinuteUtc { get; set; }
    [Id(1)] public long Balance { get; set; }
    [Id(2)] public long TotalBalance { get; set; }
    [Id(3)] public long AccumulatedTotalBalance { get; set; }
    [Id(4)] public bool IsFilled { get; set; }
}
