/*
 * Describes a token-usage and quota snapshot as a message derived from SignalRDtoBase, with nested
 * types for the quota limits and the per-period usage. The constructor fixes the Type
 * discriminator, so every instance is sent as a token-monitor usage update. Limits branch into
 * providers, each with its windows and reset credits, and Periods branch into today, month and
 * all-time, each with capabilities and per-client rows. Usage and quota each have their own
 * status, source, failure reason and read time, so one reading can fail while the other still
 * reports. Most numbers are nullable, keeping a missing reading apart from zero.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Token-monitor usage snapshot pushed to every client: today's totals, the provider quota
/// limits and the usage per period.
/// </summary>
[MessagePackObject]
public sealed class TokenMonitorUsageUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Required by both the required modifier and [Required], so every initializer must set Status
    /// and Source.
    /// </summary>
    [Required]
    [Key("status")]
    public required string Status { get; set; }

    [Required]
    [Key("source")]
    public required string Source { get; set; }

    [Key("failureReason")]
    public string? FailureReason { get; set; }

    [Key("dateKey")]
    public string? DateKey { get; set; }

    /// <summary>
    /// Nullable, so null stays distinct from a count of 0.
    /// </summary>
    [Key("totalTokens")]
    public long? TotalTokens { get; set; }

    /// <summary>
    /// Money is held as decimal, which keeps cent amounts exact where double would round.
    /// </summary>
    [Key("costUsd")]
    public decimal? CostUsd { get; set; }

    [Key("readAtUtc")]
    public DateTime? ReadAtUtc { get; set; }

    /// <summary>
    /// Not nullable, so it is 0 when left unset.
    /// </summary>
    [Key("snapshotVersion")]
    public long SnapshotVersion { get; set; }

    [Key("limits")]
    public TokenMonitorLimitsSignalRDto? Limits { get; set; }

    [Key("periods")]
    public TokenMonitorPeriodsSignalRDto? Periods { get; set; }

    [Key("quotaSource")]
    public string? QuotaSource { get; set; }

    [Key("quotaStatus")]
    public string? QuotaStatus { get; set; }

    [Key("quotaFailureReason")]
    public string? QuotaFailureReason { get; set; }

    [Key("quotaReadAtUtc")]
    public DateTime? QuotaReadAtUtc { get; set; }

    /// <summary>
    /// Public and parameterless so serializers and initializers can build it, and the body sets
    /// only the discriminator.
    /// </summary>
    public TokenMonitorUsageUpdatedDto()
    {
        Type = "tokenmonitor.usage.updated.v1";
    }
}

[MessagePackObject]
public sealed class TokenMonitorLimitsSignalRDto
{
    [Key("updatedAtUtc")] public DateTime? UpdatedAtUtc { get; set; }
    [Key("refreshMs")] public int? RefreshMs { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    [Key("providers")] public List<TokenMonitorLimitProviderSignalRDto> Providers { get; set; } = [];
}

[MessagePackObject]
public sealed class TokenMonitorLimitProviderSignalRDto
{
    [Key("provider")] public string? Provider { get; set; }
    [Key("status")] public string? Status { get; set; }
    [Key("planLabel")] public string? PlanLabel { get; set; }
    [Key("updatedAtUtc")] public DateTime? UpdatedAtUtc { get; set; }
    [Key("windows")] public List<TokenMonitorLimitWindowSignalRDto> Windows { get; set; } = [];
    [Key("balanceUsd")] public decimal? BalanceUsd { get; set; }
    [Key("resetCredits")] public TokenMonitorResetCreditsSignalRDto? ResetCredits { get; set; }
}

[MessagePackObject]
public sealed class TokenMonitorLimitWindowSignalRDto
{
    [Key("kind")] public string? Kind { get; set; }
    [Key("label")] public string? Label { get; set; }
    /// <summary>
    /// A window may report percentages, absolute used, limit and remaining amounts in Currency, or
    /// both, and each value is nullable on its own.
    /// </summary>
    [Key("usedPercent")] public double? UsedPercent { get; set; }
    [Key("remainingPercent")] public double? RemainingPercent { get; set; }
    [Key("used")] public double? Used { get; set; }
    [Key("limit")] public double? Limit { get; set; }
    [Key("remaining")] public double? Remaining { get; set; }
    [Key("currency")] public string? Currency { get; set; }
    [Key("resetsAtUtc")] public DateTime? ResetsAtUtc { get; set; }
    [Key("windowMinutes")] public int? WindowMinutes { get; set; }
    [Key("resetDescription")] public string? ResetDescription { get; set; }
    [Key("meterVisible")] public bool? MeterVisible { get; set; }
}

[MessagePackObject]
public sealed class TokenMonitorResetCreditsSignalRDto
{
    /// <summary>
    /// A plain int, so having no credits is 0 rather than null, and NextExpiresAtUtc is sent beside
    /// the full ExpirationsUtc list.
    /// </summary>
    [Key("availableCount")] public int AvailableCount { get; set; }
    [Key("nextExpiresAtUtc")] public DateTime? NextExpiresAtUtc { get; set; }
    [Key("expirationsUtc")] public List<DateTime> ExpirationsUtc { get; set; } = [];
}

[MessagePackObject]
public sealed class TokenMonitorPeriodsSignalRDto
{
    /// <summary>
    /// Each period is optional.
    /// </summary>
    [Key("today")] public TokenMonitorPeriodSignalRDto? Today { get; set; }
    [Key("month")] public TokenMonitorPeriodSignalRDto? Month { get; set; }
    [Key("allTime")] public TokenMonitorPeriodSignalRDto? AllTime { get; set; }
}

[MessagePackObject]
public sealed class TokenMonitorPeriodSignalRDto
{
    [Key("totalTokens")] public long? TotalTokens { get; set; }
    [Key("costUsd")] public decimal? CostUsd { get; set; }
    [Key("cacheReadTokens")] public long? CacheReadTokens { get; set; }
    [Key("cacheWriteTokens")] public long? CacheWriteTokens { get; set; }
    [Key("outputTokens")] public long? OutputTokens { get; set; }
    /// <summary>
    /// The timed counts sit beside the plain totals and carry their own duration.
    /// </summary>
    [Key("timedTokens")] public long? TimedTokens { get; set; }
    [Key("timedOutputTokens")] public long? TimedOutputTokens { get; set; }
    [Key("timedDurationMs")] public long? TimedDurationMs { get; set; }
    [Key("capabilities")] public TokenMonitorPeriodCapabilitiesSignalRDto? Capabilities { get; set; }
    /// <summary>
    /// Per-client rows start as an empty list.
    /// </summary>
    [Key("clients")] public List<TokenMonitorPeriodClientSignalRDto> Clients { get; set; } = [];
}

[MessagePackObject]
public sealed class TokenMonitorPeriodCapabilitiesSignalRDto
{
    /// <summary>
    /// Nullable flags, so a capability that is not reported stays distinct from false.
    /// </summary>
    [Key("tokenComponents")] public bool? TokenComponents { get; set; }
    [Key("throughput")] public bool? Throughput { get; set; }
}

[MessagePackObject]
public sealed class TokenMonitorPeriodClientSignalRDto
{
    [Key("client")] public string? Client { get; set; }
    [Key("tokens")] public long? Tokens { get; set; }
    [Key("costUsd")] public decimal? CostUsd { get; set; }
}
