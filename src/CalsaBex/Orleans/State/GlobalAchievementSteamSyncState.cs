/*
 * Serializable map of Steam sync entries, keyed case-insensitively by achievement id.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.GlobalAchievementSteamSyncState")]
public sealed class GlobalAchievementSteamSyncState
{
    [Id(0)]
    public Dictionary<string, GlobalAchievementSteamSyncEntryState> Achievements { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
}
