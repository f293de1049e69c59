/*
 * Versioned model catalog, with entry lists keyed case-insensitively, so ids that differ only in
 * case share one list.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.ModelCatalogState")]
public class ModelCatalogState
{
    [Id(0)]
    public int Version { get; set; }

    [Id(1)]
    public Dictionary<string, List<ModelCatalogEntryState>> EntriesByAgentCliId { get; set; } =
        new(System.StringComparer.OrdinalIgnoreCase);
}
