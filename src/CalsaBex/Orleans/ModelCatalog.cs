/*
 * Defines serializable model catalog shapes. Entries belong to an agent CLI and carry default
 * parameters and field constraints; a versioned snapshot groups them by agent CLI id. A separate
 * system catalog lists items with compatible primary families and a preference group, under a
 * source, version, publish and load time, staleness flag and last error.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.ModelFieldConstraintState")]
public class ModelFieldConstraintState
{
    [Id(0)] public string Key { get; set; } = string.Empty;
    [Id(1)] public bool IsRequired { get; set; }
    [Id(2)] public bool IsReadOnly { get; set; }
    [Id(3)] public string? Description { get; set; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.ModelCatalogEntryState")]
public class ModelCatalogEntryState
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string AgentCliId { get; set; } = string.Empty;
    [Id(2)] public string Family { get; set; } = string.Empty;
    [Id(3)] public string Name { get; set; } = string.Empty;
    [Id(4)] public string? Summary { get; set; }
    [Id(5)] public string? SourceLabel { get; set; }
    [Id(6)] public int SortOrder { get; set; }
    /// <summary>
    /// A dictionary made by this initializer compares keys ordinally, ignoring case, so
    /// "Temperature" and "temperature" name the same default.
    /// </summary>
    [Id(7)] public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Each constraint names a field by Key and marks it required or read-only.
    /// </summary>
    [Id(8)] public List<ModelFieldConstraintState> FieldConstraints { get; set; } = [];
    [Id(9)] public string? Icon { get; set; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.ModelCatalogSnapshot")]
public class ModelCatalogSnapshot
{
    /// <summary>
    /// An integer version, unlike the string Version of the system catalog snapshot.
    /// </summary>
    [Id(0)] public int Version { get; set; }

    /// <summary>
    /// Keyed by agent CLI id, ignoring case when built by this initializer; each value is that
    /// CLI's list of entries.
    /// </summary>
    [Id(1)] public Dictionary<string, List<ModelCatalogEntryState>> EntriesByAgentCliId { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.ModelCatalogSystemItemSnapshot")]
public class ModelCatalogSystemItemSnapshot
{
    [Id(0)] public string Id { get; set; } = string.Empty;

    [Id(1)] public string Name { get; set; } = string.Empty;

    [Id(2)] public string Family { get; set; } = string.Empty;

    /// <summary>
    /// Nullable here, while catalog entries require a non-null AgentCliId.
    /// </summary>
    [Id(3)] public string? AgentCliId { get; set; }

    [Id(4)] public string? Summary { get; set; }

    [Id(5)] public string? Icon { get; set; }

    [Id(6)] public string SourceLabel { get; set; } = string.Empty;

    [Id(7)] public int SortOrder { get; set; }

    /// <summary>
    /// The id numbers skip 8; a new field may take any unused id, but existing ids must keep their
    /// numbers.
    /// </summary>
    [Id(9)] public List<string> CompatiblePrimaryFamilies { get; set; } = [];

    [Id(10)] public Dictionary<string, string> DefaultParameters { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    [Id(11)] public List<ModelFieldConstraintState> FieldConstraints { get; set; } = [];

    [Id(12)] public string? PreferenceGroup { get; set; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.ModelCatalogSystemSnapshot")]
public class ModelCatalogSystemSnapshot
{
    /// <summary>
    /// Defaults to "remote" when nothing else is set.
    /// </summary>
    [Id(0)] public string Source { get; set; } = "remote";

    [Id(1)] public string Version { get; set; } = string.Empty;

    [Id(2)] public DateTimeOffset? PublishedAt { get; set; }

    [Id(3)] public DateTimeOffset LoadedAt { get; set; }

    [Id(4)] public bool IsStale { get; set; }

    [Id(5)] public string? LastError { get; set; }

    [Id(6)] public List<ModelCatalogSystemItemSnapshot> Items { get; set; } = [];
}
