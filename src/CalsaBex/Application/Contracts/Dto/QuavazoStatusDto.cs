/*
 * Carries a serializable Quavazo balance status: public and total balances, the daily consumed
 * amount, the UTC day key string it belongs to, and an optional auto-growth status for the viewer.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QuavazoStatusDto
{
    [Id(0)] public long PublicBalance { get; set; }
    [Id(1)] public long TotalBalance { get; set; }
    [Id(2)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(3)] public long DailyConsumedAmount { get; set; }
    [Id(4)] public string TodayKeyUtc { get; set; } = string.Empty;
    [Id(5)] public QuavazoAutoGrowthStatusDto? ViewerAutoGrowth { get; set; }
}
