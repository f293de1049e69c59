/*
 * Holds settings bound from the "SecondaryProfessionCatalog" section: a remote catalog address, a
 * bundled snapshot path and a remote timeout.
 */
namespace CalsaBex.Application;

public class SecondaryProfessionCatalogOptions
{
    public const string SectionName = "SecondaryProfessionCatalog";

    public string RemoteCatalogUrl { get; set; } = "https://index.catalog.example/secondary-professions/index.json";

    public string BundledSnapshotPath { get; set; } = "Assets/secondary-professions.index.json";

    public int RemoteTimeoutSeconds { get; set; } = 10;
}
