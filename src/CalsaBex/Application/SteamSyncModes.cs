namespace CalsaBex.Application;

/// <summary>
/// Sync modes of the Steam achievement sync: "incremental" pushes what the grain still lists as
/// pending, "full" compares with Steam's own list.
/// </summary>
public static class SteamSyncModes
{
    public const string Incremental = "incremental";
    public const string Full = "full";

    /// <summary>
    /// Trims and lower-cases the mode; a missing or blank mode is incremental.
    /// </summary>
    public static string Normalize(string? mode)
    {
        return string.IsNullOrWhiteSpace(mode)
            ? Incremental
            : mode.Trim().ToLowerInvariant();
    }
}
