/*
 * Serializable Orleans state holding a version and catalog entry lists grouped by primary
 * profession id; ids that differ only in letter case share one list.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.SecondaryProfessionCatalogState")]
public class SecondaryProfessionCatalogState
{
    [Id(0)]
    public int Version { get; set; }

    [Id(1)]
    public Dictionary<string, List<SecondaryProfessionCatalogEntryState>> EntriesByPrimaryProfessionId { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);
}
