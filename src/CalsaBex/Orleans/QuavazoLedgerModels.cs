using Orleans;
using MessagePack;
using CalsaBex.Models;
using System.Collections.Generic;

namespace CalsaBex.Orleans;

/// <summary>
/// Represents a snapshot of the Quavazo balance state.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoSnapshot")]
public sealed class QuavazoSnapshot
{
    /// <summary>
    /// Gets or sets the public Quavazo balance.
    /// </summary>
    [global::Orleans.Id(0)]
    public long PublicBalance { get; set; }

    /// <summary>
    /// Gets or sets the UTC time of the last update.
    /// </summary>
    [global::Orleans.Id(2)]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the accumulated total balance, which only increases.
    /// </summary>
    [global::Orleans.Id(3)]
    public long AccumulatedTotalBalance { get; set; }

    /// <summary>
    /// Gets or sets the authoritative viewer-presence state shown on the hero page.
    /// </summary>
    [global::Orleans.Id(4)]
    public QuavazoViewerAutoGrowthStatus ViewerAutoGrowth { get; set; }

    /// <summary>
    /// Gets or sets the total Quavazo consumed on the reset day.
    /// </summary>
    [global::Orleans.Id(5)]
    public long DailyConsumedAmount { get; set; }

    /// <summary>
    /// Gets or sets the UTC daily boundary key represented by the cached reset totals.
    /// </summary>
    [global::Orleans.Id(6)]
    public string TodayKeyUtc { get; set; } = string.Empty;
}

/// <summary>
/// Represents the authoritative viewer-presence auto-growth status shown on the hero page.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoViewerAutoGrowthStatus")]
[global::MessagePack.MessagePackObject]
public sealed class QuavazoViewerAutoGrowthStatus
{
    /// <summary>
    /// Gets or sets the status kind: active, inactive, capped, or paused.
    /// </summary>
    [global::Orleans.Id(0)]
    [global::MessagePack.Key("status")]
    public string Status { get; set; } = "paused";

    /// <summary>
    /// Gets or sets the continuous online minutes that the authority has already counted today.
    /// </summary>
    [global::Orleans.Id(1)]
    [global::MessagePack.Key("onlineMinutesToday")]
    public int OnlineMinutesToday { get; set; }

    /// <summary>
    /// Gets or sets the total viewer auto-growth reward already minted today.
    /// </summary>
    [global::Orleans.Id(2)]
    [global::MessagePack.Key("earnedToday")]
    public long EarnedToday { get; set; }

    /// <summary>
    /// Gets or sets the daily reward cap.
    /// </summary>
    [global::Orleans.Id(3)]
    [global::MessagePack.Key("dailyCap")]
    public long DailyCap { get; set; }

    /// <summary>
    /// Gets or sets the highest milestone counted so far today.
    /// </summary>
    [global::Orleans.Id(4)]
    [global::MessagePack.Key("currentMilestoneMinutes")]
    public int CurrentMilestoneMinutes { get; set; }

    /// <summary>
    /// Gets or sets the next future milestone minute, when one exists.
    /// </summary>
    [global::Orleans.Id(5)]
    [global::MessagePack.Key("nextMilestoneMinutes")]
    public int? NextMilestoneMinutes { get; set; }

    /// <summary>
    /// Gets or sets the next future reward amount, when one exists.
    /// </summary>
    [global::Orleans.Id(6)]
    [global::MessagePack.Key("nextRewardAmount")]
    public long? NextRewardAmount { get; set; }

    /// <summary>
    /// Gets or sets the last integrated heartbeat time.
    /// </summary>
    [global::Orleans.Id(7)]
    [global::MessagePack.Key("lastHeartbeatAtUtc")]
    public DateTime? LastHeartbeatAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the UTC day key represented by the projected today fields.
    /// </summary>
    [global::Orleans.Id(8)]
    [global::MessagePack.Key("todayKeyUtc")]
    public string TodayKeyUtc { get; set; } = string.Empty;
}

/// <summary>
/// One client heartbeat reported to the Quavazo authority. The MessagePack keys are wire names
/// and must not be renamed.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoPresenceReportRequest")]
[global::MessagePack.MessagePackObject]
public sealed class QuavazoPresenceReportRequest
{
    /// <summary>
    /// Gets or sets the current viewer user ID.
    /// </summary>
    [global::Orleans.Id(0)]
    [global::MessagePack.Key("userId")]
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the optional SignalR connection ID.
    /// </summary>
    [global::Orleans.Id(1)]
    [global::MessagePack.Key("connectionId")]
    public string? ConnectionId { get; set; }

    /// <summary>
    /// Gets or sets the client-observed report time in UTC.
    /// </summary>
    [global::Orleans.Id(2)]
    [global::MessagePack.Key("reportedAtUtc")]
    public DateTime ReportedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the last local user interaction time in UTC when one exists.
    /// </summary>
    [global::Orleans.Id(3)]
    [global::MessagePack.Key("lastActivityAtUtc")]
    public DateTime? LastActivityAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the browser document visibility state.
    /// </summary>
    [global::Orleans.Id(4)]
    [global::MessagePack.Key("visibilityState")]
    public string? VisibilityState { get; set; }

    /// <summary>
    /// Gets or sets whether the browser contributes navigator online observation.
    /// </summary>
    [global::Orleans.Id(5)]
    [global::MessagePack.Key("isBrowserOnline")]
    public bool? IsBrowserOnline { get; set; }
}

/// <summary>
/// Carries one pending Quavazo statistics broadcast candidate across grain/service boundaries.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoPendingStatisticsSnapshot")]
public sealed class QuavazoPendingStatisticsSnapshot
{
    /// <summary>
    /// Gets or sets the canonical public statistics snapshot.
    /// </summary>
    [global::Orleans.Id(0)]
    public QuavazoSnapshot Snapshot { get; set; } = new();

    /// <summary>
    /// Gets or sets the UTC time when this statistics version was observed.
    /// </summary>
    [global::Orleans.Id(1)]
    public DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the low-cardinality source category that produced this version.
    /// </summary>
    [global::Orleans.Id(2)]
    public string SourceCategory { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether the aggregate has throttled statistics changes not yet visible on SignalR.
    /// </summary>
    [global::Orleans.Id(3)]
    public bool IsDirty { get; set; }
}

/// <summary>
/// Orleans field ids are not in declaration order here: OccurredAtUtc is 2 and Reason is 1. The
/// serialized ids must stay as they are, whatever the property order.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoHeroBindingReconciliationRequest")]
public sealed class QuavazoHeroBindingReconciliationRequest
{
    /// <summary>
    /// Gets or sets the Hero identifiers that are currently valid.
    /// </summary>
    [global::Orleans.Id(0)]
    public List<string> ValidHeroIds { get; set; } = new();

    /// <summary>
    /// Gets or sets the logical authority time used for the reconciliation.
    /// </summary>
    [global::Orleans.Id(2)]
    public DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the optional reconciliation reason.
    /// </summary>
    [global::Orleans.Id(1)]
    public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// When WasChanged is false, ReclaimedHeroIds is expected to stay empty and ReclaimedBalance zero,
/// since nothing was removed.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoHeroBindingReconciliationResult")]
public sealed class QuavazoHeroBindingReconciliationResult
{
    /// <summary>
    /// Gets or sets the current Quavazo snapshot.
    /// </summary>
    [global::Orleans.Id(0)]
    public QuavazoSnapshot Snapshot { get; set; } = new();

    /// <summary>
    /// Gets or sets whether the stored binding was changed.
    /// </summary>
    [global::Orleans.Id(1)]
    public bool WasChanged { get; set; }

    /// <summary>
    /// Gets or sets the balance reclaimed to the public pool for invalid bindings.
    /// </summary>
    [global::Orleans.Id(2)]
    public long ReclaimedBalance { get; set; }

    /// <summary>
    /// Gets or sets the invalid Hero bindings that were removed.
    /// </summary>
    [global::Orleans.Id(3)]
    public List<string> ReclaimedHeroIds { get; set; } = new();
}
