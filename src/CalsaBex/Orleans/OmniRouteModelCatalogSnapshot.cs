using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Represents an OmniRoute model snapshot exposed through Orleans.
/// </summary>
[GenerateSerializer]
public sealed class OmniRouteModelCatalogSnapshot
{
    /// <summary>
    /// Gets or sets the model entries.
    /// </summary>
    [Id(0)]
    public List<OmniRouteModelCatalogEntrySnapshot> Entries { get; set; } = new();

    /// <summary>
    /// Gets or sets the most recent refresh attempt.
    /// </summary>
    [Id(1)]
    public DateTimeOffset? LastAttemptedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the most recent successful refresh timestamp.
    /// </summary>
    [Id(2)]
    public DateTimeOffset? LastSuccessfulRefreshAtUtc { get; set; }

    /// <summary>
    /// Gets or sets whether the current snapshot is stale.
    /// </summary>
    [Id(3)]
    public bool IsStale { get; set; }

    /// <summary>
    /// Gets or sets the normalized source endpoint.
    /// </summary>
    [Id(4)]
    public string? Source { get; set; }

    /// <summary>
    /// Gets or sets the last refresh error.
    /// </summary>
    [Id(5)]
    public string? LastError { get; set; }

    /// <summary>
    /// Gets or sets the most recent refresh duration in milliseconds.
    /// </summary>
    [Id(6)]
    public int? RefreshDurationMs { get; set; }

    /// <summary>
    /// Gets or sets the normalized API base endpoint used by DirectToken callers.
    /// </summary>
    [Id(7)]
    public string? ApiEndpoint { get; set; }
}

/// <summary>
/// Represents one OmniRoute model entry exposed through Orleans.
/// </summary>
[GenerateSerializer]
public sealed class OmniRouteModelCatalogEntrySnapshot
{
    /// <summary>
    /// Gets or sets the provider identifier.
    /// </summary>
    [Id(0)]
    public string? ProviderId { get; set; }

    /// <summary>
    /// Gets or sets the raw model identifier.
    /// </summary>
    [Id(1)]
    public string? ModelId { get; set; }

    /// <summary>
    /// Gets or sets the provider-qualified model identifier.
    /// </summary>
    [Id(2)]
    public string? QualifiedModelId { get; set; }

    /// <summary>
    /// Gets or sets the reported model owner.
    /// </summary>
    [Id(3)]
    public string? OwnedBy { get; set; }
}
