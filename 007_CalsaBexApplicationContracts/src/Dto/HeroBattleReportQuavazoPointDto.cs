using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportQuavazoPointDto
{
    [Id(0)] public DateTime? BucketMinuteUtc { get; set; }
    [Id(1)] public int Balance { get; set; }
    [Id(2)] public int TotalBalance { get; set; }
    [Id(3)] public int AccumulatedTotalBalance { get; set; }
    [Id(4)] public bool IsFilled { get; set; }
}
