namespace CalsaBex.Dlc;

/// <summary>
/// Brings DLC ids to one canonical form so that every source (host catalog, configuration, saved
/// program options, grain keys) is keyed the same way: trimmed, lower case, and with the legacy
/// "pcode." prefix under its current name "calsabex.".
/// </summary>
public static class DlcIdCanonicalizer
{
    private const string LegacyPrefix = "pcode.";
    private const string CanonicalPrefix = "calsabex.";

    /// <summary>
    /// Returns the canonical id, or an empty string for a null or blank id.
    /// </summary>
    public static string Normalize(string? dlcId)
    {
        if (string.IsNullOrWhiteSpace(dlcId))
        {
            return string.Empty;
        }

        var normalized = dlcId.Trim().ToLowerInvariant();
        return normalized.StartsWith(LegacyPrefix, StringComparison.Ordinal)
            ? CanonicalPrefix + normalized[LegacyPrefix.Length..]
            : normalized;
    }

    /// <summary>
    /// The first id wins; the fallback is used when the first gives nothing.
    /// </summary>
    public static string NormalizeCanonical(string? dlcId, string? fallback = null)
    {
        var normalized = Normalize(dlcId);
        return normalized.Length > 0 ? normalized : Normalize(fallback);
    }
}
