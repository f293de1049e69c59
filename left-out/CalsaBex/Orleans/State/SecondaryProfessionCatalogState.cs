using Orleans;

namespace CalsaBex.Orleans.State;

/// <summary>
/// Catalog: primary profession id → secondary profession entries.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.SecondaryProfessionCatalogState")]
public class SecondaryProfessionCatalogState
{
    /// <summary>
    /// Each Id number is a serialized identity, so entries may be added under new numbers but
    /// existing ones must keep theirs.
    /// </summary>
    [Id(0)]
    public int Version { get; set; }

    /// <summary>Keyed by primary profession id (e.g. MINING).</summary>
    [Id(1)] 
    public Dictionary<string, List<SecondaryProfessionCatalogEntryState>> EntriesByPrimaryProfessionId { get; set; } = new();
}
