/*
 * Holds the OpenCode model list as provider and model entries, together with refresh timing,
 * staleness, a source label, the last error and the refresh duration, in Orleans-serialized form.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.OpenCodeModelCatalogEntrySnapshot")]
public class OpenCodeModelCatalogEntrySnapshot
{
    [Id(0)]
    public string ProviderId { get; set; } = string.Empty;

    [Id(1)]
    public string ModelId { get; set; } = string.Empty;

    /// <summary>
    /// Stored next to ProviderId and ModelId and not derived from them here, so whoever fills an
    /// entry must keep all three consistent.
    /// </summary>
    [Id(2)]
    public string QualifiedModelId { get; set; } = string.Empty;
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.OpenCodeModelCatalogSnapshot")]
public class OpenCodeModelCatalogSnapshot
{
    [Id(0)]
    public List<OpenCodeModelCatalogEntrySnapshot> Entries { get; set; } = new();

    [Id(1)]
    public System.DateTimeOffset? LastAttemptedAt { get; set; }

    [Id(2)]
    public System.DateTimeOffset? LastSuccessfulRefreshAt { get; set; }

    [Id(3)]
    public bool IsStale { get; set; }

    /// <summary>
    /// Defaults to the label "opencode models" when nothing sets it.
    /// </summary>
    [Id(4)]
    public string Source { get; set; } = "opencode models";

    [Id(5)]
    public string? LastError { get; set; }

    [Id(6)]
    public int? RefreshDurationMs { get; set; }
}
