namespace CalsaBex.SignalR.Hubs;

/// <summary>
/// Subscription modes a client may ask for: "legacy-replay" replays the session history over the
/// hub, "live-only" sends live messages only (the client loads history over HTTP).
/// </summary>
public static class SessionSubscriptionMode
{
    public const string LegacyReplay = "legacy-replay";

    public const string LiveOnly = "live-only";

    /// <summary>
    /// Reads the requested mode case-insensitively; a missing or unknown mode is legacy replay.
    /// </summary>
    public static string Normalize(string? mode)
    {
        return string.Equals(mode?.Trim(), LiveOnly, StringComparison.OrdinalIgnoreCase)
            ? LiveOnly
            : LegacyReplay;
    }
}
