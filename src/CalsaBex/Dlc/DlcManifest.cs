namespace CalsaBex.Dlc;

/// <summary>
/// The package's "dlc.json". Read case-insensitively; a missing enabledByDefault leaves the
/// package enabled, and missing lists read as empty.
/// </summary>
public sealed class DlcManifest
{
    public string DlcId { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string Version { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string EntryAssembly { get; set; } = string.Empty;
    public bool EnabledByDefault { get; set; } = true;
    /// <summary>
    /// When set, the package must carry a signed grant of this type.
    /// </summary>
    public string? GrantType { get; set; }
    public List<string> SupportedRuntimes { get; set; } = [];
    public DlcHostCompatibility HostCompatibility { get; set; } = new();
    public List<DlcContentCollection> ContentCollections { get; set; } = [];
}

/// <summary>
/// Semantic-version bounds on the host, both inclusive and both optional.
/// </summary>
public sealed class DlcHostCompatibility
{
    public string? MinHostVersion { get; set; }
    public string? MaxHostVersion { get; set; }
}

public sealed class DlcContentCollection
{
    public string Name { get; set; } = string.Empty;
    public string RelativePath { get; set; } = string.Empty;
    public string SchemaVersion { get; set; } = string.Empty;
}

/// <summary>
/// The package's "manifest.files.json": every listed file must exist, and a given size or
/// "sha256:" checksum must match the file on disk.
/// </summary>
public sealed class DlcFilesManifest
{
    public List<DlcFilesManifestEntry> Files { get; set; } = [];
}

public sealed class DlcFilesManifestEntry
{
    public string Path { get; set; } = string.Empty;
    public long? Size { get; set; }
    public string? Checksum { get; set; }
}
