/*
 * Serializable state for a catalog of secondary professions: a snapshot groups entry lists under
 * primary profession ids, and each entry carries display text, a sort order, default parameters
 * and optional field constraints.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans
{
    [GenerateSerializer]
    public class SecondaryProfessionCatalogEntryState
    {
        /// <summary>
        /// Orleans matches members by these Id numbers, so renumbering or reusing one breaks
        /// reading previously serialized state.
        /// </summary>
        [Id(0)] public string Id { get; set; } = string.Empty;
        [Id(1)] public string PrimaryProfessionId { get; set; } = string.Empty;
        [Id(2)] public string Family { get; set; } = string.Empty;
        [Id(3)] public string Name { get; set; } = string.Empty;
        [Id(4)] public string Summary { get; set; } = string.Empty;
        [Id(5)] public string SourceLabel { get; set; } = string.Empty;
        [Id(6)] public int SortOrder { get; set; }
        [Id(7)] public Dictionary<string, string> DefaultParameters { get; set; } = new();
        [Id(8)] public List<SecondaryProfessionFieldConstraintState>? FieldConstraints { get; set; }
        [Id(9)] public string? Icon { get; set; }
        [Id(10)] public bool? SupportsImage { get; set; }
    }

    [GenerateSerializer]
    public class SecondaryProfessionCatalogSnapshot
    {
        [Id(0)] public int Version { get; set; } = 1;
        /// <summary>
        /// Keys compare ordinally ignoring case, so ids differing only in letter case share one
        /// list.
        /// </summary>
        [Id(1)] public Dictionary<string, List<SecondaryProfessionCatalogEntryState>> EntriesByPrimaryProfessionId { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
