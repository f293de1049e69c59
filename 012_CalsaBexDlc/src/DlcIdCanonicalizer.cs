namespace CalsaBex.Dlc;

/// <summary>
/// Brings DLC ids into one spelling. Normalize trims and lower-cases an id; NormalizeCanonical
/// also maps the legacy "pcode." prefix onto the current "calsabex." one, so both spellings of
/// an add-on key the same settings and match the same host entries.
/// </summary>
public static class DlcIdCanonicalizer
{
    private const string LegacyPrefix = "pcode.";
    private const string CanonicalPrefix = "calsabex.";

    public static string Normalize(string? dlcId)
    {
        return string.IsNullOrWhiteSpace(dlcId) ? string.Empty : dlcId.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// The fallback is used when the id itself is blank.
    /// </summary>
    public static string NormalizeCanonical(string? dlcId, string? fallback = null)
    {
        var normalized = Normalize(dlcId);
        if (normalized.Length == 0)
        {
            normalized = Normalize(fallback);
        }

        return normalized.StartsWith(LegacyPrefix, StringComparison.Ordinal)
            ? CanonicalPrefix + normalized[LegacyPrefix.Length..]
            : normalized;
    }
}
