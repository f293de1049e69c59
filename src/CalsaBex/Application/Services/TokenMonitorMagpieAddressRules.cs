using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Normalizes the single Magpie origin endpoint used by the local product.
/// A bare host:port pair is treated as an http:// address; credentials,
/// query strings and fragments are rejected.
/// </summary>
public static class TokenMonitorMagpieAddressRules
{
    public const string InvalidAddressMessage =
        "tokenMonitor.magpieAddress must be an absolute http:// or https:// URL, "
        + "or a host:port pair, without credentials, query or fragment.";

    public static string? Normalize(string? address)
    {
        var text = address?.Trim();
        if (string.IsNullOrEmpty(text)) return null;
        var candidate = !text.Contains("://", StringComparison.Ordinal)
            && IsBareHostPort(text)
                ? "http://" + text
                : text;
        // The raw '?' and '#' check rejects these characters anywhere, including the path.
        // HasUserInfoSeparator looks for '@' in the raw authority text as well as in the parsed
        // UserInfo.
        if (candidate.Contains('?') || candidate.Contains('#')
            || !Uri.TryCreate(candidate, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            || string.IsNullOrEmpty(uri.Host)
            || !string.IsNullOrEmpty(uri.UserInfo)
            || HasUserInfoSeparator(candidate)
            || !string.IsNullOrEmpty(uri.Query)
            || !string.IsNullOrEmpty(uri.Fragment))
        {
            throw new UserFriendlyException(
                InvalidAddressMessage,
                logLevel: LogLevel.Warning);
        }
        return uri.AbsoluteUri.TrimEnd('/');
    }

    public static string? TryNormalize(string? address)
    {
        try { return Normalize(address); }
        catch (UserFriendlyException) { return null; }
    }

    /// <summary>
    /// Requires a non-empty host before the last colon and only ASCII digits after it. For example,
    /// "a:12x" and ":80" give false.
    /// </summary>
    private static bool IsBareHostPort(string value)
    {
        if (value.Any(c => char.IsWhiteSpace(c)
            || c is '/' or '?' or '#' or '@')) return false;
        var separator = value.LastIndexOf(':');
        return separator > 0
            && separator < value.Length - 1
            && value[(separator + 1)..].All(char.IsAsciiDigit);
    }

    private static bool HasUserInfoSeparator(string value)
    {
        var schemeEnd = value.IndexOf("://", StringComparison.Ordinal);
        if (schemeEnd < 0) return false;
        var authorityStart = schemeEnd + 3;
        var authorityEnd = value.IndexOf('/', authorityStart);
        var authority = authorityEnd >= 0
            ? value[authorityStart..authorityEnd]
            : value[authorityStart..];
        return authority.Contains('@');
    }
}
