namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO for Quavazo balance snapshot updates.
/// </summary>
[MessagePack.MessagePackObject]
public class QuavazoSnapshotUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Balance that third parties compete over.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("publicBalance")]
    public required long PublicBalance { get; set; }

    /// <summary>
    /// Balance held by the aggregate, including public and personal funds.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("totalBalance")]
    public required long TotalBalance { get; set; }

    /// <summary>
    /// Amount canonically attributed to the current UTC date segment.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("dailyConsumedAmount")]
    public required long DailyConsumedAmount { get; set; }

    /// <summary>
    /// UTC date segment for the snapshot, formatted as yyyy-MM-dd, for example 2026-04-30.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("todayKeyUtc")]
    public required string TodayKeyUtc { get; set; }

    /// <summary>
    /// Optional server warning timestamp when balance was recovered through economy reconciliation.
    /// </summary>
    [MessagePack.Key("updatedAtUtc")]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Optional ownerless viewer auto-growth snapshot. Recipient filtering prevents other users from receiving this object.
    /// </summary>
    [MessagePack.Key("viewerAutoGrowth")]
    public QuavazoViewerAutoGrowthSignalRDto? ViewerAutoGrowth { get; set; }

    /// <summary>
    /// Target is null, so the recipients are chosen by the sender.
    /// </summary>
    public QuavazoSnapshotUpdatedDto()
    {
        Type = "quavazo.snapshot.updated.v1";
        Target = null;
    }
}

/// <summary>
/// Recipient-filtered viewer auto-growth status embedded in Quavazo SignalR snapshots.
/// It carries no ownerUserId, aggregateId, or account balance identity.
/// </summary>
[MessagePack.MessagePackObject]
public class QuavazoViewerAutoGrowthSignalRDto
{
    /// <summary>
    /// Free-form status text; the values it may take are not limited here.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("status")]
    public required string Status { get; set; }

    /// <summary>
    /// Counts whole minutes online within the day named by TodayKeyUtc.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("onlineMinutesToday")]
    public required int OnlineMinutesToday { get; set; }

    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("earnedToday")]
    public required long EarnedToday { get; set; }

    /// <summary>
    /// EarnedToday is reported alongside this cap; no check here keeps it at or below the cap.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("dailyCap")]
    public required long DailyCap { get; set; }

    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("currentMilestoneMinutes")]
    public required int CurrentMilestoneMinutes { get; set; }

    /// <summary>
    /// Null when no further milestone exists.
    /// </summary>
    [MessagePack.Key("nextMilestoneMinutes")]
    public int? NextMilestoneMinutes { get; set; }

    /// <summary>
    /// Null together with no next milestone, when there is no further reward to show.
    /// </summary>
    [MessagePack.Key("nextRewardAmount")]
    public long? NextRewardAmount { get; set; }

    [MessagePack.Key("lastHeartbeatAtUtc")]
    public DateTime? LastHeartbeatAtUtc { get; set; }

    /// <summary>
    /// Same yyyy-MM-dd UTC day format as the parent snapshot's key.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("todayKeyUtc")]
    public required string TodayKeyUtc { get; set; }
}
