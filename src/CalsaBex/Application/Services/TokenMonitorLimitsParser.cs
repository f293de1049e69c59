/*
 * Turns Magpie JSON into token-monitor DTOs without throwing on bad data. ParseLimits walks the
 * providers array, passing each entry to ParseProvider, which calls ParseWindow for each window
 * and ParseResetCredits once. ParsePeriod reads the period totals, then ParseCapabilities and
 * ParseClients. An optional field that is missing, the wrong JSON kind or out of range becomes
 * null. An array entry that lacks required text is skipped. Every method is static, and there is
 * no shared state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Validates Magpie's normalized limit payload without treating optional or inactive data as fatal.
/// </summary>
public static class TokenMonitorLimitsParser
{
    /// <summary>
    /// These caps count only accepted entries. Rejected items do not use up a slot, so a loop may
    /// look at more raw items than the cap. Everything past the cap is dropped silently; for
    /// example, with 40 valid providers only the first 32 are kept.
    /// </summary>
    public const int MaxProviders = 32;
    public const int MaxWindowsPerProvider = 16;
    public const int MaxExpirations = 32;
    public const int MaxClientsPerPeriod = 64;

    /// <summary>
    /// Returns null only when the root is not an object. A missing or non-array "providers" still
    /// gives a DTO with an empty Providers list.
    /// </summary>
    public static TokenMonitorLimitsDto? ParseLimits(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.Object) return null;
        var providers = new List<TokenMonitorLimitProviderDto>();
        if (element.TryGetProperty("providers", out var array)
            && array.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in array.EnumerateArray())
            {
                if (providers.Count >= MaxProviders) break;
                var provider = ParseProvider(item);
                if (provider != null) providers.Add(provider);
            }
        }
        return new TokenMonitorLimitsDto
        {
            UpdatedAtUtc = ReadTimestamp(element, "updatedAt"),
            RefreshMs = ReadPositiveInt(element, "refreshMs"),
            Providers = providers,
        };
    }

    /// <summary>
    /// Unlike ParseLimits, this rejects the whole period when totalTokens or costUsd is missing,
    /// fractional (tokens) or negative. For example, {"totalTokens": 10, "costUsd": -1} gives null.
    /// Bad optional counts only null their own field.
    /// </summary>
    public static TokenMonitorPeriodDto? ParsePeriod(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.Object) return null;
        if (!ReadNonNegativeLong(element, "totalTokens", out var total)) return null;
        if (!ReadNonNegativeDecimal(element, "costUsd", out var cost)) return null;
        return new TokenMonitorPeriodDto
        {
            TotalTokens = total,
            CostUsd = cost,
            CacheReadTokens = ReadNonNegativeLongOrNull(element, "cacheReadTokens"),
            CacheWriteTokens = ReadNonNegativeLongOrNull(element, "cacheWriteTokens"),
            OutputTokens = ReadNonNegativeLongOrNull(element, "outputTokens"),
            TimedTokens = ReadNonNegativeLongOrNull(element, "timedTokens"),
            TimedOutputTokens = ReadNonNegativeLongOrNull(element, "timedOutputTokens"),
            TimedDurationMs = ReadNonNegativeLongOrNull(element, "timedDurationMs"),
            Capabilities = ParseCapabilities(element),
            Clients = ParseClients(element),
        };
    }

    private static TokenMonitorLimitProviderDto? ParseProvider(JsonElement item)
    {
        if (item.ValueKind != JsonValueKind.Object) return null;
        var provider = ReadText(item, "provider");
        var status = ReadText(item, "status");
        // Both fields are required. ReadText also treats a whitespace-only string as missing, so
        // such a provider is skipped.
        if (provider == null || status == null) return null;
        var windows = new List<TokenMonitorLimitWindowDto>();
        if (item.TryGetProperty("windows", out var windowArray)
            && windowArray.ValueKind == JsonValueKind.Array)
        {
            foreach (var windowElement in windowArray.EnumerateArray())
            {
                if (windows.Count >= MaxWindowsPerProvider) break;
                var window = ParseWindow(windowElement);
                if (window != null) windows.Add(window);
            }
        }
        return new TokenMonitorLimitProviderDto
        {
            Provider = provider,
            Status = status,
            PlanLabel = ReadText(item, "planLabel"),
            UpdatedAtUtc = ReadTimestamp(item, "updatedAt"),
            Windows = windows,
            BalanceUsd = ReadDecimal(item, "balanceUsd"),
            ResetCredits = ParseResetCredits(item),
        };
    }

    private static TokenMonitorLimitWindowDto? ParseWindow(JsonElement item)
    {
        if (item.ValueKind != JsonValueKind.Object) return null;
        var kind = ReadText(item, "kind");
        if (kind == null) return null;
        // Percent and amount values are not range-checked against each other. A value is kept if
        // it is a finite JSON number.
        return new TokenMonitorLimitWindowDto
        {
            Kind = kind,
            Label = ReadText(item, "label"),
            UsedPercent = ReadDouble(item, "usedPercent"),
            RemainingPercent = ReadDouble(item, "remainingPercent"),
            Used = ReadDouble(item, "used"),
            Limit = ReadDouble(item, "limit"),
            Remaining = ReadDouble(item, "remaining"),
            Currency = ReadText(item, "currency"),
            ResetsAtUtc = ReadTimestamp(item, "resetsAt"),
            WindowMinutes = ReadPositiveInt(item, "windowMinutes"),
            ResetDescription = ReadText(item, "resetDescription"),
            MeterVisible = ReadBool(item, "showMeter"),
        };
    }

    private static TokenMonitorResetCreditsDto? ParseResetCredits(JsonElement provider)
    {
        if (!provider.TryGetProperty("resetCredits", out var item)
            || item.ValueKind != JsonValueKind.Object)
            return null;
        var expirations = new List<DateTimeOffset>();
        if (item.TryGetProperty("expirations", out var array)
            && array.ValueKind == JsonValueKind.Array)
        {
            foreach (var entry in array.EnumerateArray())
            {
                if (expirations.Count >= MaxExpirations) break;
                // Entries that are not strings or do not parse as timestamps are skipped and do
                // not count toward MaxExpirations.
                if (entry.ValueKind == JsonValueKind.String
                    && TryParseTimestamp(entry.GetString(), out var timestamp))
                    expirations.Add(timestamp);
            }
        }
        return new TokenMonitorResetCreditsDto
        {
            AvailableCount = ReadNonNegativeInt(item, "availableCount"),
            NextExpiresAtUtc = ReadTimestamp(item, "nextExpiresAt"),
            ExpirationsUtc = expirations,
        };
    }

    private static TokenMonitorPeriodCapabilitiesDto? ParseCapabilities(JsonElement period)
    {
        if (!period.TryGetProperty("capabilities", out var item)
            || item.ValueKind != JsonValueKind.Object)
            return null;
        return new TokenMonitorPeriodCapabilitiesDto
        {
            TokenComponents = ReadBool(item, "tokenComponents"),
            Throughput = ReadBool(item, "throughput"),
        };
    }

    /// <summary>
    /// Returns an empty list rather than null. A client is kept only when its token count is a
    /// non-negative integer and "clientCosts" has a matching non-negative number. For example,
    /// clients {"a":5,"b":3} with clientCosts {"a":0.2} gives only "a".
    /// </summary>
    private static IReadOnlyList<TokenMonitorPeriodClientDto> ParseClients(JsonElement period)
    {
        var clients = new List<TokenMonitorPeriodClientDto>();
        if (!period.TryGetProperty("clients", out var dictionary)
            || dictionary.ValueKind != JsonValueKind.Object)
            return clients;
        var hasCosts = period.TryGetProperty("clientCosts", out var costs)
            && costs.ValueKind == JsonValueKind.Object;
        foreach (var property in dictionary.EnumerateObject())
        {
            if (clients.Count >= MaxClientsPerPeriod) break;
            // TryGetInt64 fails for fractional or out-of-range numbers, so a value such as 5.5 is
            // skipped.
            if (string.IsNullOrWhiteSpace(property.Name)
                || property.Value.ValueKind != JsonValueKind.Number
                || !property.Value.TryGetInt64(out var tokens)
                || tokens < 0) continue;
            if (!hasCosts
                || !costs.TryGetProperty(property.Name, out var costElement)
                || !TryGetNonNegativeDecimal(costElement, out var costUsd))
                continue;
            clients.Add(new TokenMonitorPeriodClientDto
            {
                Client = property.Name,
                Tokens = tokens,
                CostUsd = costUsd,
            });
        }
        return clients;
    }

    private static string? ReadText(JsonElement item, string name)
    {
        if (!item.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.String)
            return null;
        var text = value.GetString();
        // Whitespace-only text becomes null, so callers can treat null as "absent" in one check.
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }

    private static DateTimeOffset? ReadTimestamp(JsonElement item, string name)
    {
        if (!item.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.String
            || !TryParseTimestamp(value.GetString(), out var timestamp))
            return null;
        return timestamp;
    }

    /// <summary>
    /// With DateTimeStyles.None, a string that has no offset is read at the local machine's offset.
    /// </summary>
    private static bool TryParseTimestamp(string? text, out DateTimeOffset parsed)
    {
        parsed = default;
        return !string.IsNullOrWhiteSpace(text)
            && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out parsed);
    }

    /// <summary>
    /// Zero is rejected here but accepted by ReadNonNegativeInt. For example, refreshMs 0 gives
    /// null, while availableCount 0 gives 0. Fractional values and values beyond int range give
    /// null in both.
    /// </summary>
    private static int? ReadPositiveInt(JsonElement item, string name)
    {
        if (!item.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.Number
            || !value.TryGetInt32(out var number)
            || number <= 0) return null;
        return number;
    }

    private static int? ReadNonNegativeInt(JsonElement item, string name)
    {
        if (!item.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.Number
            || !value.TryGetInt32(out var number)
            || number < 0) return null;
        return number;
    }

    private static double? ReadDouble(JsonElement item, string name)
    {
        if (!item.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.Number
            || !value.TryGetDouble(out var number)
            || !double.IsFinite(number)) return null;
        return number;
    }

    private static decimal? ReadDecimal(JsonElement item, string name)
    {
        if (!item.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.Number
            || !value.TryGetDecimal(out var number)) return null;
        return number;
    }

    /// <summary>
    /// Only JSON true and false map to a value; a string such as "true" gives null, not false.
    /// </summary>
    private static bool? ReadBool(JsonElement item, string name)
    {
        if (!item.TryGetProperty(name, out var value)) return null;
        return value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null,
        };
    }

    /// <summary>
    /// When the value is negative, number may still hold it while false is returned, so callers
    /// read number only on true.
    /// </summary>
    private static bool ReadNonNegativeLong(JsonElement item, string name, out long number)
    {
        number = 0;
        return item.TryGetProperty(name, out var value)
            && TryGetNonNegativeLong(value, out number);
    }

    private static bool ReadNonNegativeDecimal(JsonElement item, string name, out decimal number)
    {
        number = 0;
        return item.TryGetProperty(name, out var value)
            && TryGetNonNegativeDecimal(value, out number);
    }

    private static long? ReadNonNegativeLongOrNull(JsonElement item, string name) =>
        ReadNonNegativeLong(item, name, out var number) ? number : null;

    private static bool TryGetNonNegativeLong(JsonElement value, out long number)
    {
        number = 0;
        return value.ValueKind == JsonValueKind.Number
            && value.TryGetInt64(out number)
            && number >= 0;
    }

    /// <summary>
    /// TryGetDecimal fails for numbers outside decimal's range, so those values count as invalid
    /// rather than being rounded.
    /// </summary>
    private static bool TryGetNonNegativeDecimal(JsonElement value, out decimal number)
    {
        number = 0;
        return value.ValueKind == JsonValueKind.Number
            && value.TryGetDecimal(out number)
            && number >= 0;
    }
}
