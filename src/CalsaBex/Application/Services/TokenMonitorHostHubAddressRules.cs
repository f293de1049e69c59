/*
 * Checks and canonicalises the configured hub address. Blank or null input gives null. Any other
 * value must be an absolute http or https URL with a host, and no credentials, query or fragment,
 * or a user-facing warning exception is thrown. TryNormalize turns that exception into null, so
 * its null means either no address or a bad one.
 */
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Application.Services;

public static class TokenMonitorHostHubAddressRules
{
    public const string InvalidAddressMessage = "tokenMonitor.hostHubAddress must be an absolute http:// or https:// URL without credentials, query or fragment.";
    public static string? Normalize(string? address)
    {
        var value = address?.Trim();
        if (string.IsNullOrEmpty(value)) return null;
        // '?' and '#' are rejected in the raw text before parsing, and '@' in the raw authority,
        // along with the parsed parts.
        if (value.Contains('?') || value.Contains('#') || !Uri.TryCreate(value, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) || string.IsNullOrEmpty(uri.Host) ||
            !string.IsNullOrEmpty(uri.UserInfo) || HasUserInfoSeparator(value) ||
            !string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
        {
            throw new UserFriendlyException(InvalidAddressMessage, logLevel: LogLevel.Warning);
        }
        var normalized = uri.AbsoluteUri;
        if (normalized.EndsWith('/') && uri.AbsolutePath != "/") normalized = normalized[..^1];
        return normalized;
    }

    public static string? TryNormalize(string? address)
    {
        try { return Normalize(address); }
        catch (UserFriendlyException) { return null; }
    }

    private static bool HasUserInfoSeparator(string value)
    {
        var schemeEnd = value.IndexOf("://", StringComparison.Ordinal);
        if (schemeEnd < 0) return false;
        var authorityStart = schemeEnd + 3;
        var authorityEnd = value.IndexOf('/', authorityStart);
        var authority = authorityEnd >= 0 ? value[authorityStart..authorityEnd] : value[authorityStart..];
        return authority.Contains('@');
    }
}
