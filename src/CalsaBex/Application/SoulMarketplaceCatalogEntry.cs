/*
 * Declares the public persona record of the marketplace and the internal classes that
 * catalog-sources is read into: a provenance block with two paths and a combination formula, a
 * list of main catalogs and a list of orthogonal catalogs. Every list, nested object and string
 * starts non-null, so a document that leaves out a section yields empty values instead of nulls.
 */
namespace CalsaBex.Application;

/// <summary>
/// One persona of the marketplace: a main catalog combined with an orthogonal expression catalog.
/// </summary>
public sealed record SoulMarketplaceCatalogEntry(
    string SoulCatalogId,
    string DisplayName,
    string StyleType,
    string Summary,
    string Soul,
    string Example,
    string Provenance,
    string MainCatalogName,
    string OrthogonalCatalogName,
    IReadOnlyList<string> Keywords);

/// <summary>
/// The embedded catalog-sources.json document the entries are built from.
/// </summary>
internal sealed class SoulMarketplaceCatalogSourceDocument
{
    public SoulMarketplaceCatalogProvenance Provenance { get; set; } = new();

    public List<SoulMarketplaceMainCatalogSource> MainCatalogs { get; set; } = [];

    public List<SoulMarketplaceOrthogonalCatalogSource> OrthogonalCatalogs { get; set; } = [];
}

internal sealed class SoulMarketplaceCatalogProvenance
{
    public string MainPath { get; set; } = string.Empty;

    public string OrthPath { get; set; } = string.Empty;

    public string CombinationFormula { get; set; } = string.Empty;
}

internal sealed class SoulMarketplaceMainCatalogSource
{
    /// <summary>
    /// Main and orthogonal sources share Index, Name, Core and Signature; only a main source has a
    /// Category.
    /// </summary>
    public int Index { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public string Core { get; set; } = string.Empty;

    public string Signature { get; set; } = string.Empty;
}

internal sealed class SoulMarketplaceOrthogonalCatalogSource
{
    public int Index { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Core { get; set; } = string.Empty;

    public string Signature { get; set; } = string.Empty;
}
