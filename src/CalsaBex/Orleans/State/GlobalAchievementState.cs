/*
 * Serializable per-user global achievement record: per-track lifetime progress, processed source
 * keys, pending reward grants, first-completion times, distinct source values and Steam sync
 * status. Keyed collections compare keys ordinal case-insensitively, and the Orleans [Id] numbers
 * fix field identity in serialized data.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.GlobalAchievementState")]
public sealed class GlobalAchievementState
{
    [Id(0)]
    public string UserId { get; set; } = "__global_single_user__";

    [Id(1)]
    public DateTime? UpdatedAtUtc { get; set; }

    [Id(2)]
    public Dictionary<string, GlobalAchievementTrackState> Tracks { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    [Id(3)]
    public HashSet<string> ProcessedSourceKeys { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(4)]
    public GlobalAchievementNotification? LatestNotification { get; set; }

    [Id(5)]
    public Dictionary<string, GlobalAchievementPendingRewardGrantState> PendingRewardGrants { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    [Id(6)]
    public Dictionary<string, DateTime> FirstExperienceCompletedAtUtc { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    [Id(7)]
    public Dictionary<string, HashSet<string>> DistinctSourceValues { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Created eagerly, so a freshly constructed instance never has a null SteamSync.
    /// </summary>
    [Id(8)]
    public GlobalAchievementSteamSyncState SteamSync { get; set; } = new();
}
