/*
 * Converts the source-selection strings in requests to enum selections and back. The Validate
 * methods let null through, return a recognised token unchanged, and throw a UserFriendlyException
 * logged at warning level for anything else. The Parse methods do the exact mapping that
 * validation relies on, and ToWire maps an enum back to its string. Matching is case-sensitive and
 * exact, so "Auto" or "magpie " is rejected.
 */
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Strict wire contract for the public Token Monitor source-selection request
/// fields. Unknown strings are rejected rather than coerced.
/// </summary>
public static class TokenMonitorSourceSelectionRules
{
    /// <summary>
    /// The tokens named in this message must match exactly the ones ParseUsage accepts.
    /// </summary>
    public const string InvalidUsageSourceMessage =
        "tokenMonitor.usageSource must be one of auto, tokscale, magpie or hostHub.";

    public const string InvalidQuotaSourceMessage =
        "tokenMonitor.quotaSource must be one of auto, magpie or hostHub.";

    /// <summary>
    /// Validates an incoming request usage wire token. Null remains valid.
    /// </summary>
    public static string? ValidateUsageRequest(string? value)
    {
        // A null token passes unchanged; only non-null strings are checked.
        if (value is null)
        {
            return null;
        }

        // Returns the original string rather than the parsed enum, so callers that need the
        // selection call ParseUsage again.
        return ParseUsage(value) is not null
            ? value
            : throw new UserFriendlyException(InvalidUsageSourceMessage, null!, null, null, LogLevel.Warning);
    }

    /// <summary>
    /// Validates an incoming request quota wire token. Null remains valid.
    /// </summary>
    public static string? ValidateQuotaRequest(string? value)
    {
        if (value is null)
        {
            return null;
        }

        return ParseQuota(value) is not null
            ? value
            : throw new UserFriendlyException(InvalidQuotaSourceMessage, null!, null, null, LogLevel.Warning);
    }

    /// <summary>
    /// Unrecognised strings and null both map to null, which is what the Validate methods treat as
    /// invalid.
    /// </summary>
    public static TokenMonitorUsageSelection? ParseUsage(string? value)
    {
        return value switch
        {
            "auto" => TokenMonitorUsageSelection.auto,
            "tokscale" => TokenMonitorUsageSelection.tokscale,
            "magpie" => TokenMonitorUsageSelection.magpie,
            "hostHub" => TokenMonitorUsageSelection.hostHub,
            _ => null
        };
    }

    /// <summary>
    /// "tokscale" is a usage-only token, so ParseQuota returns null for it and ValidateQuotaRequest
    /// throws.
    /// </summary>
    public static TokenMonitorQuotaSelection? ParseQuota(string? value)
    {
        return value switch
        {
            "auto" => TokenMonitorQuotaSelection.auto,
            "magpie" => TokenMonitorQuotaSelection.magpie,
            "hostHub" => TokenMonitorQuotaSelection.hostHub,
            _ => null
        };
    }

    /// <summary>
    /// Values outside the named members, such as an integer cast to the enum, map to "auto", so the
    /// output always parses back.
    /// </summary>
    public static string ToWire(TokenMonitorUsageSelection selection)
    {
        return selection switch
        {
            TokenMonitorUsageSelection.auto => "auto",
            TokenMonitorUsageSelection.tokscale => "tokscale",
            TokenMonitorUsageSelection.magpie => "magpie",
            TokenMonitorUsageSelection.hostHub => "hostHub",
            _ => "auto"
        };
    }

    /// <summary>
    /// As with usage, an unnamed value falls back to "auto".
    /// </summary>
    public static string ToWire(TokenMonitorQuotaSelection selection)
    {
        return selection switch
        {
            TokenMonitorQuotaSelection.auto => "auto",
            TokenMonitorQuotaSelection.magpie => "magpie",
            TokenMonitorQuotaSelection.hostHub => "hostHub",
            _ => "auto"
        };
    }
}
