using System;
using System.Collections.Generic;

namespace CalsaBex.Orleans;

/// <summary>
/// Snapshot of the OpenCode model catalog cached in the singleton catalog grain.
/// </summary>
[GenerateSerializer]
public class OpenCodeModelCatalogSnapshot
{
    /// <summary>
    /// Models currently cached from the CLI source of truth.
    /// </summary>
    [Id(0)]
    public List<OpenCodeModelCatalogEntrySnapshot> Entries { get; set; } = [];

    /// <summary>
    /// The last time the catalog refresh workflow ran.
    /// </summary>
    [Id(1)]
    public DateTime? LastAttemptedAt { get; set; }

    /// <summary>
    /// The last time the cache was replaced with freshly fetched data.
    /// </summary>
    [Id(2)]
    public DateTime? LastSuccessfulRefreshAt { get; set; }

    /// <summary>
    /// Indicates that the cache is being served from stale data after a refresh failure.
    /// </summary>
    [Id(3)]
    public bool IsStale { get; set; }

    /// <summary>
    /// Identifies whether the snapshot currently reflects cache data or an empty fallback.
    /// </summary>
    [Id(4)]
    public string? Source { get; set; }

    /// <summary>
    /// The most recent refresh failure, if any.
    /// </summary>
    [Id(5)]
    public string? LastError { get; set; }

    /// <summary>
    /// The duration of the last attempted refresh in milliseconds.
    /// </summary>
    [Id(6)]
    public double? RefreshDurationMs { get; set; }
}
