/*
 * Carries a Magpie model catalog between grains as Orleans-serialized data. One snapshot holds a
 * list of per-model entries plus refresh bookkeeping: attempt and success times, staleness,
 * failure details, configuration fingerprint, base URL, agent id and refresh duration. Each
 * property's [Id] number fixes its place in the wire format, so existing ids must not change.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.MagpieModelCatalogEntrySnapshot")]
public sealed class MagpieModelCatalogEntrySnapshot
{
    /// <summary>
    /// Defaults to an empty string, so a newly built entry never has a null Id.
    /// </summary>
    [Id(0)] public string Id { get; set; } = string.Empty;

    [Id(1)] public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Null means no value was set; readers must not treat it as zero.
    /// </summary>
    [Id(2)] public int? ContextLength { get; set; }

    [Id(3)] public int? MaxOutputTokens { get; set; }

    [Id(4)] public MagpieCapabilityState ImageInput { get; set; }

    [Id(5)] public MagpieCapabilityState ToolCalling { get; set; }

    [Id(6)] public MagpieCapabilityState Reasoning { get; set; }

    /// <summary>
    /// Starts as an empty list, so callers can add levels without a null check.
    /// </summary>
    [Id(7)] public List<string> ReasoningLevels { get; set; } = [];
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.MagpieModelCatalogSnapshot")]
public sealed class MagpieModelCatalogSnapshot
{
    [Id(0)] public List<MagpieModelCatalogEntrySnapshot> Entries { get; set; } = [];

    [Id(1)] public DateTimeOffset? LastAttemptedAtUtc { get; set; }

    [Id(2)] public DateTimeOffset? LastSuccessfulRefreshAtUtc { get; set; }

    [Id(3)] public bool IsStale { get; set; }

    [Id(4)] public string? StaleReason { get; set; }

    [Id(5)] public string? LastFailureKind { get; set; }

    [Id(6)] public string? LastFailureDescription { get; set; }

    [Id(7)] public string? ConfigurationFingerprint { get; set; }

    [Id(8)] public string? BaseUrl { get; set; }

    [Id(9)] public string? MagpieAgentId { get; set; }

    [Id(10)] public int? RefreshDurationMs { get; set; }

    /// <summary>
    /// Nullable, so a snapshot may carry no enablement value at all.
    /// </summary>
    [Id(11)] public MagpieUpstreamEnablement? UpstreamEnablement { get; set; }
}
