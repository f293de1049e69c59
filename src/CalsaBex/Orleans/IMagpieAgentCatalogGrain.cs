namespace CalsaBex.Orleans;

/// <summary>
/// Grain interface for the scoped Magpie agent-type catalog.
/// </summary>
[Alias("CalsaBex.Orleans.IMagpieAgentCatalogGrain")]
public interface IMagpieAgentCatalogGrain : IGrainWithStringKey
{
    /// <summary>
    /// Gets the latest resolved Magpie agent-type catalog snapshot.
    /// </summary>
    [Alias("GetSnapshotAsync")]
    Task<MagpieModelCatalogSnapshot?> GetSnapshotAsync();

    /// <summary>
    /// Stores the latest resolved Magpie agent-type catalog snapshot.
    /// </summary>
    [Alias("SetSnapshotAsync")]
    Task SetSnapshotAsync(MagpieModelCatalogSnapshot snapshot);
}
