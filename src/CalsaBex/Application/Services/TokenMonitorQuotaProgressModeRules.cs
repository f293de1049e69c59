using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>Strict parsing and canonical serialization for quotaProgressMode.</summary>
public static class TokenMonitorQuotaProgressModeRules
{
    public const string InvalidQuotaProgressModeMessage =
        "tokenMonitor.quotaProgressMode must be one of remaining or used.";

    /// <summary>
    /// Null selects the runtime default. Any non-null wire value must exactly
    /// match one of the public enum constants after trim + lower normalization.
    /// </summary>
    public static string? ValidateRequest(string? value)
    {
        if (value is null)
        {
            return null;
        }

        // Returns the caller's original string, not the trimmed and lowercased one, so " Used "
        // passes validation unchanged; use ToWire(Parse(value)) for the canonical form.
        return Parse(value) is not null ? value : throw new UserFriendlyException(
            InvalidQuotaProgressModeMessage,
            logLevel: LogLevel.Warning);
    }

    /// <summary>
    /// Matching ignores case and surrounding whitespace; any other value, including an empty
    /// string, yields null.
    /// </summary>
    public static TokenMonitorQuotaProgressMode? Parse(string? value) =>
        value?.Trim().ToLowerInvariant() switch
        {
            "remaining" => TokenMonitorQuotaProgressMode.remaining,
            "used" => TokenMonitorQuotaProgressMode.used,
            _ => null,
        };

    public static TokenMonitorQuotaProgressMode ParseOrDefault(string? value) =>
        Parse(value) ?? TokenMonitorQuotaProgressMode.remaining;

    /// <summary>
    /// Every mode other than used serialises as remaining, which matches the default chosen by
    /// ParseOrDefault.
    /// </summary>
    public static string ToWire(TokenMonitorQuotaProgressMode mode) =>
        mode == TokenMonitorQuotaProgressMode.used ? "used" : "remaining";
}
