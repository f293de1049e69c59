using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QuavazoStatusDto
{
    [Id(0)] public int PublicBalance { get; set; }
    [Id(1)] public int TotalBalance { get; set; }
    [Id(2)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(3)] public int DailyConsumedAmount { get; set; }
    [Id(4)] public DateTime? TodayKeyUtc { get; set; }
    [Id(5)] public string ViewerAutoGrowth { get; set; } = string.Empty;
}
