/*
 * Turns a tokscale JSON report into a usage result for a single "today" period. Parse catches
 * malformed JSON, and ParseRoot reads four non-negative integer token totals and a non-negative
 * decimal cost from the root object. It sums the token totals with overflow checks and adds a
 * per-client breakdown from the entries array. Any failure at the root gives a readFailed result
 * with invalidResponse. A failure inside entries only empties the client list and leaves the
 * totals in place.
 */
using System.Text.Json;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public static class TokenMonitorTokscaleReportParser
{
    /// <summary>
    /// These member names are read both on the root object and on each entry.
    /// </summary>
    private const string InputMember = "totalInput";
    private const string OutputMember = "totalOutput";
    private const string CacheReadMember = "totalCacheRead";
    private const string CacheWriteMember = "totalCacheWrite";
    private const string CostMember = "totalCost";
    private const string EntriesMember = "entries";
    private const string ClientMember = "client";

    public static TokenMonitorUsageReadResult Parse(string json, string dateKey)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return Invalid();
        }

        try
        {
            // The document is disposed after ParseRoot returns, so every value must be copied out
            // of its elements before then.
            using var document = JsonDocument.Parse(json);
            return ParseRoot(document.RootElement, dateKey);
        }
        catch (JsonException)
        {
            return Invalid();
        }
    }

    private static TokenMonitorUsageReadResult ParseRoot(JsonElement root, string dateKey)
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            return Invalid();
        }

        // All five members are required, and the check stops at the first missing or invalid one.
        if (!TryReadTokens(root, InputMember, out var input) ||
            !TryReadTokens(root, OutputMember, out var output) ||
            !TryReadTokens(root, CacheReadMember, out var cacheRead) ||
            !TryReadTokens(root, CacheWriteMember, out var cacheWrite) ||
            !TryReadCost(root, CostMember, out var cost))
        {
            return Invalid();
        }

        long totalTokens;
        try
        {
            // Checked addition makes a sum past long.MaxValue throw, which is turned into an
            // invalid result instead of wrapping to a negative total.
            totalTokens = checked(input + output + cacheRead + cacheWrite);
        }
        catch (OverflowException)
        {
            return Invalid();
        }

        var today = new TokenMonitorPeriodDto
        {
            TotalTokens = totalTokens,
            CostUsd = cost,
            CacheReadTokens = cacheRead,
            CacheWriteTokens = cacheWrite,
            OutputTokens = output,
            Clients = BuildClients(root),
            Capabilities = new TokenMonitorPeriodCapabilitiesDto
            {
                TokenComponents = true,
                Throughput = false,
            },
        };
        return new TokenMonitorUsageReadResult(
            TokenMonitorUsageStatus.ok,
            dateKey,
            totalTokens,
            cost,
            TokenMonitorUsageSource.tokscale,
            null,
            null,
            new TokenMonitorPeriodsDto { Today = today });
    }

    private static IReadOnlyList<TokenMonitorPeriodClientDto> BuildClients(JsonElement root)
    {
        // A missing entries member, or one that is not an array, gives an empty breakdown rather
        // than a failure.
        if (!root.TryGetProperty(EntriesMember, out var entries) || entries.ValueKind != JsonValueKind.Array)
        {
            return [];
        }

        // Clients are kept in the order they are first seen, because dictionary enumeration order
        // is not guaranteed.
        var order = new List<string>();
        var sums = new Dictionary<string, (long Tokens, decimal Cost)>(StringComparer.Ordinal);
        try
        {
            foreach (var entry in entries.EnumerateArray())
            {
                // A single malformed entry discards the whole breakdown.
                if (!TryReadEntry(entry, out var clientName, out var tokens, out var cost))
                {
                    return [];
                }

                // For example, entries A with 10 tokens, B with 5 and A with 3 give A 13 and B 5,
                // in the order A then B.
                if (!sums.TryGetValue(clientName, out var current))
                {
                    order.Add(clientName);
                    current = (0, 0m);
                }

                // Decimal addition throws OverflowException even outside a checked context, so the
                // same catch also covers cost overflow.
                sums[clientName] = (checked(current.Tokens + tokens), current.Cost + cost);
            }
        }
        catch (OverflowException)
        {
            return [];
        }

        return order.Select(client => new TokenMonitorPeriodClientDto
        {
            Client = client,
            Tokens = sums[client].Tokens,
            CostUsd = sums[client].Cost,
        }).ToList();
    }

    /// <summary>
    /// An entry must be an object with a non-blank string client and the same five numeric members
    /// as the root. The out values stay at their defaults when it fails.
    /// </summary>
    private static bool TryReadEntry(JsonElement entry, out string client, out long tokens, out decimal cost)
    {
        client = string.Empty;
        tokens = 0;
        cost = 0m;
        if (entry.ValueKind != JsonValueKind.Object ||
            !entry.TryGetProperty(ClientMember, out var clientValue) || clientValue.ValueKind != JsonValueKind.String ||
            string.IsNullOrWhiteSpace(clientValue.GetString()) ||
            !TryReadTokens(entry, InputMember, out var input) ||
            !TryReadTokens(entry, OutputMember, out var output) ||
            !TryReadTokens(entry, CacheReadMember, out var cacheRead) ||
            !TryReadTokens(entry, CacheWriteMember, out var cacheWrite) ||
            !TryReadCost(entry, CostMember, out var entryCost))
        {
            return false;
        }

        client = clientValue.GetString()!;
        // An overflow here throws out of this method and is caught in BuildClients.
        tokens = checked(input + output + cacheRead + cacheWrite);
        cost = entryCost;
        return true;
    }

    /// <summary>
    /// TryGetInt64 rejects fractional or out-of-range numbers such as 12.5. Negative values are
    /// rejected afterwards.
    /// </summary>
    private static bool TryReadTokens(JsonElement element, string member, out long value)
    {
        value = 0;
        return element.TryGetProperty(member, out var property)
               && property.ValueKind == JsonValueKind.Number
               && property.TryGetInt64(out value)
               && value >= 0;
    }

    private static bool TryReadCost(JsonElement element, string member, out decimal value)
    {
        value = 0;
        // Negative costs are rejected, and so are numbers that do not fit in a decimal.
        return element.TryGetProperty(member, out var property)
               && property.ValueKind == JsonValueKind.Number
               && property.TryGetDecimal(out value)
               && value >= 0;
    }

    /// <summary>
    /// The failure result carries no date, totals or periods.
    /// </summary>
    private static TokenMonitorUsageReadResult Invalid() =>
        new(TokenMonitorUsageStatus.readFailed,
            null,
            null,
            null,
            TokenMonitorUsageSource.tokscale,
            TokenMonitorFailureReason.invalidResponse,
            null,
            null);
}
