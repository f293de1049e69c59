/*
 * Defines serializable Orleans state and message shapes for a secondary-profession catalog and for
 * auto-task project context. The [Id] numbers fix each member's slot in the generated serializer,
 * and the [Alias] strings name the types independently of their CLR names. Changing either can
 * make previously stored or in-flight data unreadable. The versioned catalog snapshot groups
 * entries into lists keyed by primary profession id. The system snapshot keeps a flat item list
 * together with a string version, publish and load times, a staleness flag and the last error.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SecondaryProfessionFieldConstraintState")]
public class SecondaryProfessionFieldConstraintState
{
	[Id(0)] public string Key { get; set; } = string.Empty;
	[Id(1)] public bool IsRequired { get; set; }
	[Id(2)] public bool IsReadOnly { get; set; }
	[Id(3)] public string? Description { get; set; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SecondaryProfessionCatalogEntryState")]
public class SecondaryProfessionCatalogEntryState
{
	[Id(0)] public string Id { get; set; } = string.Empty;
	[Id(1)] public string PrimaryProfessionId { get; set; } = string.Empty;
	[Id(2)] public string Family { get; set; } = string.Empty;
	[Id(3)] public string Name { get; set; } = string.Empty;
	[Id(4)] public string? Summary { get; set; }
	[Id(5)] public string? SourceLabel { get; set; }
	[Id(6)] public int SortOrder { get; set; }
	/// <summary>
	/// Parameter keys match case-insensitively, but assigning a new dictionary replaces that
	/// comparer with whatever the assigned dictionary uses.
	/// </summary>
	[Id(7)] public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	[Id(8)] public List<SecondaryProfessionFieldConstraintState> FieldConstraints { get; set; } = [];
	[Id(9)] public string? Icon { get; set; }
	[Id(10)] public bool? SupportsImage { get; set; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SecondaryProfessionCatalogSnapshot")]
public class SecondaryProfessionCatalogSnapshot
{
	[Id(0)] public int Version { get; set; }
	/// <summary>
	/// Keys are primary profession ids compared case-insensitively, so "Dev" and "dev" address the
	/// same entry list.
	/// </summary>
	[Id(1)] public Dictionary<string, List<SecondaryProfessionCatalogEntryState>> EntriesByPrimaryProfessionId { get; set; } =
		new(StringComparer.OrdinalIgnoreCase);
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SecondaryProfessionCatalogSystemItemSnapshot")]
public class SecondaryProfessionCatalogSystemItemSnapshot
{
	[Id(0)] public string Id { get; set; } = string.Empty;
	[Id(1)] public string Name { get; set; } = string.Empty;
	[Id(2)] public string Family { get; set; } = string.Empty;
	[Id(3)] public string? PrimaryProfessionId { get; set; }
	[Id(4)] public string? Summary { get; set; }
	[Id(5)] public string? Icon { get; set; }
	[Id(6)] public string SourceLabel { get; set; } = string.Empty;
	[Id(7)] public int SortOrder { get; set; }
	[Id(8)] public bool SupportsImage { get; set; }
	[Id(9)] public List<string> CompatiblePrimaryFamilies { get; set; } = [];
	[Id(10)] public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	[Id(11)] public List<SecondaryProfessionFieldConstraintState> FieldConstraints { get; set; } = [];
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SecondaryProfessionCatalogSystemSnapshot")]
public class SecondaryProfessionCatalogSystemSnapshot
{
	/// <summary>
	/// Holds "remote" unless a different source is assigned.
	/// </summary>
	[Id(0)] public string Source { get; set; } = "remote";
	[Id(1)] public string Version { get; set; } = string.Empty;
	/// <summary>
	/// Null when no publish time is known, whereas LoadedAt is non-nullable and defaults to
	/// DateTimeOffset.MinValue if never set.
	/// </summary>
	[Id(2)] public DateTimeOffset? PublishedAt { get; set; }
	[Id(3)] public DateTimeOffset LoadedAt { get; set; }
	[Id(4)] public bool IsStale { get; set; }
	[Id(5)] public string? LastError { get; set; }
	[Id(6)] public List<SecondaryProfessionCatalogSystemItemSnapshot> Items { get; set; } = [];
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.AutoTaskContextCommand")]
public record AutoTaskContextCommand
{
	/// <summary>
	/// Must be supplied in every object initializer because it is marked required.
	/// </summary>
	[Id(0)] public required ProjectId ProjectId { get; init; }
	[Id(1)] public string? RepositoryPath { get; init; }
	/// <summary>
	/// Unlike the lists on the catalog classes, this list has no initializer, so it is null unless
	/// the sender sets it.
	/// </summary>
	[Id(2)] public List<ProjectId> ProjectIds { get; init; }
	[Id(3)] public string? TargetType { get; init; }
	[Id(4)] public string? VaultId { get; init; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.AutoTaskProjectReference")]
public record AutoTaskProjectReference
{
	/// <summary>
	/// All three members are required, so an initializer must set the project id, name and path
	/// together.
	/// </summary>
	[Id(0)] public required ProjectId ProjectId { get; init; }
	[Id(1)] public required string ProjectName { get; init; }
	[Id(2)] public required string ProjectPath { get; init; }
}
