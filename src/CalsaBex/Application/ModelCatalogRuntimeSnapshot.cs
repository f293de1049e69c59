using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Application;

/// <summary>
/// Describes the secondary-profession settings snapshot currently served at runtime.
/// </summary>
public sealed class ModelCatalogRuntimeSnapshot
{
    /// <summary>
    /// Gets or sets the snapshot source used by the current runtime view.
    /// </summary>
    public string Source { get; set; } = "fallback";

    /// <summary>
    /// Gets or sets the resolved catalog version.
    /// </summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the publication timestamp when available.
    /// </summary>
    public DateTimeOffset? PublishedAt { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when this snapshot was loaded.
    /// </summary>
    public DateTimeOffset LoadedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets a value indicating whether the snapshot is serving the packaged fallback.
    /// </summary>
    public bool IsStale { get; set; } = true;

    /// <summary>
    /// Gets or sets the last remote-loading error summary.
    /// </summary>
    public string? LastError { get; set; }

    /// <summary>
    /// Gets the catalog items exposed by the public settings API.
    /// </summary>
    public List<HeroModelSettingConfiguration> Items { get; set; } =
        new List<HeroModelSettingConfiguration>();
}
