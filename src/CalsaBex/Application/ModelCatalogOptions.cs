namespace CalsaBex.Application;

/// <summary>
/// Configures remote secondary-profession catalog loading with a bundled fallback.
/// </summary>
public class ModelCatalogOptions
{
    /// <summary>
    /// Configuration section these options bind from; renaming it detaches existing settings.
    /// </summary>
    public const string SectionName = "ModelCatalog";

    /// <summary>
    /// Gets or sets the stable direct HTTPS URL for the remote secondary-profession index.
    /// </summary>
    public string RemoteCatalogUrl { get; set; } =
        "https://index.catalog.example/secondary-professions/index.json";

    /// <summary>
    /// Gets or sets the packaged fallback snapshot path.
    /// </summary>
    public string BundledSnapshotPath { get; set; } = "Assets/secondary-professions.index.json";

    /// <summary>
    /// Gets or sets the maximum duration to wait for the remote catalog request.
    /// </summary>
    public int RemoteTimeoutSeconds { get; set; } = 10;
}
