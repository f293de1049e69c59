/*
 * Holds a fixed list of catalog entries and derives filtered views from it. Each view property
 * filters the list again on every read and returns a new array.
 */
namespace CalsaBex.Dlc;

public sealed class DlcCatalogSnapshot(
    IReadOnlyList<DlcCatalogEntry> entries)
{
    public IReadOnlyList<DlcCatalogEntry> Entries { get; } = entries;
    /// <summary>
    /// Grants from entries that are not enabled still count when their status is
    /// FileManifestMissing or PolicyFailed.
    /// </summary>
    public IReadOnlyList<VerifiedDlcGrant> VerifiedGrants =>
        Entries
            .Where(entry => entry.VerifiedGrant is not null &&
                            (entry.IsEnabled ||
                             entry.Status is DlcLoadStatus.FileManifestMissing or DlcLoadStatus.PolicyFailed))
            .Select(entry => entry.VerifiedGrant!)
            .ToArray();

    public IReadOnlyList<DlcCatalogEntry> EnabledEntries =>
        Entries.Where(entry => entry.IsEnabled).ToArray();

    public IReadOnlyList<DlcCatalogEntry> EntriesWithContentMounts =>
        Entries.Where(entry => entry.ContentMounts.Count > 0).ToArray();

    public static DlcCatalogSnapshot Empty { get; } =
        new([]);
}
