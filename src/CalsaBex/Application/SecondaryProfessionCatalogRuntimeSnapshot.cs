/*
 * Describes the secondary profession catalog loaded at runtime, with its source, version, load
 * time and freshness. By default it is an empty, stale "fallback" snapshot.
 */
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Application;

public sealed class SecondaryProfessionCatalogRuntimeSnapshot
{
    public string Source { get; set; } = "fallback";

    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Set to the current UTC time when the object is built, unless it is assigned later.
    /// </summary>
    public DateTimeOffset LoadedAt { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset? PublishedAt { get; set; }

    public bool IsStale { get; set; } = true;

    public string? LastError { get; set; }

    public List<HeroSecondaryProfessionSettingConfiguration> Items { get; set; } = [];
}
