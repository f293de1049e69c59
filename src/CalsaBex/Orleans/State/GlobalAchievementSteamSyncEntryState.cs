/*
 * Serializable sync status for one local achievement mapped to a Steam achievement id: a status
 * string that starts as "pending", attempt and success times, an attempt count and the last error
 * text.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.GlobalAchievementSteamSyncEntryState")]
public sealed class GlobalAchievementSteamSyncEntryState
{
    [Id(0)]
    public string LocalAchievementId { get; set; } = string.Empty;

    [Id(1)]
    public string SteamAchievementId { get; set; } = string.Empty;

    [Id(2)]
    public string Status { get; set; } = "pending";

    [Id(3)]
    public DateTime? LastAttemptAtUtc { get; set; }

    [Id(4)]
    public DateTime? LastSuccessAtUtc { get; set; }

    [Id(5)]
    public int AttemptCount { get; set; }

    [Id(6)]
    public string? LastErrorSummary { get; set; }
}
