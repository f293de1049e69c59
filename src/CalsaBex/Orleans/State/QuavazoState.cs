/*
 * Serializable ledger state for Quavazo. It holds public and accumulated balances, per-hero
 * balances, and processed execution, reward grant and hero power probe ids. It also holds per-user
 * auto-growth ledgers, a daily consumption ledger, settled round draw counts and pending
 * statistics. ToSnapshot turns this into a view with clamped values. Ids are declared out of order
 * and matched by value, so they must stay as they are.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.QuavazoState")]
public sealed class QuavazoState
{
    [Id(0)]
    public long PublicBalance { get; set; }

    [Id(3)]
    public DateTime? UpdatedAtUtc { get; set; }

    [Id(6)]
    public long AccumulatedTotalBalance { get; set; }

    [Id(7)]
    public QuavazoPendingStatisticsSnapshot? PendingStatisticsSnapshot { get; set; }

    [Id(8)]
    public DateTime? LastStatisticsFlushAtUtc { get; set; }

    /// <summary>
    /// HeroBalances and ProcessedExecutionIds use the default string comparer, so they are
    /// case-sensitive, unlike the case-insensitive sets and maps that follow.
    /// </summary>
    [Id(1)]
    public Dictionary<string, long> HeroBalances { get; set; } = new();

    [Id(2)]
    public HashSet<string> ProcessedExecutionIds { get; set; } = new();

    [Id(9)]
    public Dictionary<string, QuavazoAutoGrowthLedger> AutoGrowthLedgersByUserId { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(10)]
    public HashSet<string> ProcessedRewardGrantIds { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(11)]
    public QuavazoDailyConsumptionLedger DailyConsumptionLedger { get; set; } = new();

    /// <summary>
    /// Applied draw count of every settled round, so a resumed settlement gets the same answer.
    /// </summary>
    [Id(12)]
    public Dictionary<string, int> SettledRoundDrawCounts { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(13)]
    public HashSet<string> ProcessedHeroPowerProbeIds { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public QuavazoSnapshot ToSnapshot(QuavazoViewerAutoGrowthStatus? viewerAutoGrowth = null)
    {
        // Negative balances show as 0.
        var safePublicBalance = Math.Max(0, PublicBalance);
        // The accumulated total is raised to at least the clamped public balance. PublicBalance 50
        // with AccumulatedTotalBalance 30 gives 50, and PublicBalance -5 with -2 gives 0. A null
        // daily ledger gives 0 consumed and an empty day key.
        return new QuavazoSnapshot
        {
            PublicBalance = safePublicBalance,
            UpdatedAtUtc = UpdatedAtUtc,
            AccumulatedTotalBalance = Math.Max(Math.Max(0, AccumulatedTotalBalance), safePublicBalance),
            ViewerAutoGrowth = viewerAutoGrowth,
            DailyConsumedAmount = Math.Max(0, DailyConsumptionLedger?.ConsumedToday ?? 0),
            TodayKeyUtc = DailyConsumptionLedger?.TodayKeyUtc ?? string.Empty
        };
    }
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.QuavazoDailyConsumptionLedger")]
public sealed class QuavazoDailyConsumptionLedger
{
    [Id(0)]
    public string TodayKeyUtc { get; set; } = string.Empty;

    [Id(1)]
    public long ConsumedToday { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.QuavazoAutoGrowthLedger")]
public sealed class QuavazoAutoGrowthLedger
{
    [Id(0)]
    public string TodayKeyUtc { get; set; } = string.Empty;

    [Id(1)]
    public int OnlineMinutesToday { get; set; }

    [Id(2)]
    public DateTime? LastCountedMinuteBucketUtc { get; set; }

    /// <summary>
    /// As a set, each milestone minute is stored at most once.
    /// </summary>
    [Id(3)]
    public HashSet<int> GrantedMilestoneMinutes { get; set; } = [];

    [Id(4)]
    public long EarnedToday { get; set; }

    [Id(5)]
    public DateTime? LastHeartbeatAtUtc { get; set; }

    [Id(6)]
    public DateTime? LastPresenceReportedAtUtc { get; set; }
}
