namespace CalsaBex.Dlc;

/// <summary>
/// Payload mount discovered from a DLC manifest.
/// </summary>
public sealed class DlcContentMount
{
    /// <summary>
    /// Gets the stable mount name declared by the DLC.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the manifest-relative path.
    /// </summary>
    public required string RelativePath { get; init; }

    /// <summary>
    /// Gets the fully resolved content root.
    /// </summary>
    public required string RootPath { get; init; }

    /// <summary>
    /// Gets the content schema version declared by the DLC.
    /// </summary>
    public required string SchemaVersion { get; init; }

    /// <summary>
    /// Gets whether the content root currently exists.
    /// </summary>
    public bool IsAvailable { get; init; }

    /// <summary>
    /// Gets diagnostics for this mount.
    /// </summary>
    public IReadOnlyList<DlcCatalogDiagnostic> Diagnostics { get; init; } = Array.Empty<DlcCatalogDiagnostic>();
}
