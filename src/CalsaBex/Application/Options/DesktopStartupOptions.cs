namespace CalsaBex.Application.Options;

/// <summary>
/// Startup options that the desktop shell hands to the backend, bound from the
/// "DesktopStartupOptions" configuration section.
/// </summary>
public sealed class DesktopStartupOptions
{
    /// <summary>
    /// Who supplied the options; only "desktop-managed" is trusted.
    /// </summary>
    public string? Source { get; set; }

    public MicrosoftStoreSponsorStartupOptions? MicrosoftStoreSponsor { get; set; }

    /// <summary>
    /// True when the options come from the desktop shell itself.
    /// </summary>
    public bool IsTrustedDesktopSource()
        => string.Equals(Source?.Trim(), "desktop-managed", StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// The Microsoft Store sponsor state that the desktop shell detected.
/// </summary>
public sealed class MicrosoftStoreSponsorStartupOptions
{
    public string? State { get; set; }

    public string? StoreId { get; set; }
}

/// <summary>
/// Normalizes the sponsor state handed over by the desktop shell.
/// </summary>
public static class DesktopSponsorStartupStates
{
    /// <summary>
    /// Returns the state trimmed and lower-cased, or null when it is blank or holds anything other
    /// than letters, digits, '-' and '_'.
    /// </summary>
    public static string? Normalize(string? state)
    {
        if (string.IsNullOrWhiteSpace(state))
        {
            return null;
        }

        var normalized = state.Trim().ToLowerInvariant();
        return normalized.All(static c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_') ? normalized : null;
    }
}
