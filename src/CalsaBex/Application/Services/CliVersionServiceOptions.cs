namespace CalsaBex.Application.Services;

/// <summary>
/// Options for the CLI version service: how long results are cached and how long a version lookup may take.
/// </summary>
public sealed class CliVersionServiceOptions
{
    /// <summary>
    /// Cached results are reused for this long before a new lookup.
    /// </summary>
    public TimeSpan CacheDuration { get; set; } = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Upper bound for one version lookup.
    /// </summary>
    public TimeSpan VersionLookupTimeout { get; set; } = TimeSpan.FromSeconds(6);
}
