namespace CalsaBex.Dlc;

/// <summary>
/// Snapshot of one discovered DLC candidate, including load state and validation details.
/// </summary>
public sealed class DlcCatalogEntry
{
    /// <summary>
    /// Gets the candidate name used by the host for selection, persistence, and policy checks.
    /// </summary>
    public required string CandidateName { get; init; }

    /// <summary>
    /// Gets the directory that owns the candidate contents.
    /// </summary>
    public required string DirectoryPath { get; init; }

    /// <summary>
    /// Gets the manifest path when available, even if the candidate failed during load.
    /// </summary>
    public string? ManifestPath { get; init; }

    /// <summary>
    /// Gets the entry assembly path when the candidate reached assembly loading.
    /// </summary>
    public string? EntryAssemblyPath { get; init; }

    /// <summary>
    /// Gets the validated manifest when manifest validation succeeds.
    /// </summary>
    public DlcManifest? Manifest { get; init; }

    /// <summary>
    /// Gets the descriptor reported by an implementation, when load succeeds.
    /// </summary>
    public DlcDescriptor? Descriptor { get; init; }

    /// <summary>
    /// Gets the current load state for the candidate.
    /// </summary>
    public required DlcLoadStatus Status { get; init; }

    /// <summary>
    /// Gets the shared DLC lifecycle state.
    /// </summary>
    public DlcLifecycleState LifecycleState { get; init; }

    /// <summary>
    /// Gets the source format that was detected for the candidate.
    /// </summary>
    public DlcSourceFormat SourceFormat { get; init; } = DlcSourceFormat.LegacyDirectory;

    /// <summary>
    /// Gets whether this candidate should be treated as enabled when warmup succeeds.
    /// </summary>
    public bool IsEnabled { get; init; }

    /// <summary>
    /// Gets whether the DLC is enabled by default when host state has no explicit override.
    /// </summary>
    public bool EnabledByDefault { get; init; } = true;

    /// <summary>
    /// Gets the persisted host-enable state when the host recognizes this extension id.
    /// </summary>
    public string HostEnablementState { get; init; } = "disabled";

    /// <summary>
    /// Gets human-readable failure details when status is not loaded.
    /// </summary>
    public string? FailureReason { get; init; }

    /// <summary>
    /// Gets structured catalog problems discovered while loading this candidate.
    /// </summary>
    public IReadOnlyList<DlcCatalogDiagnostic> Diagnostics { get; init; } = Array.Empty<DlcCatalogDiagnostic>();

    /// <summary>
    /// Gets the verified grant used to enable this candidate, if any.
    /// </summary>
    public VerifiedDlcGrant? VerifiedGrant { get; init; }

    /// <summary>
    /// Gets additive content mounts discovered for this candidate.
    /// </summary>
    public IReadOnlyList<DlcContentMount> ContentMounts { get; init; } = Array.Empty<DlcContentMount>();
}

/// <summary>
/// Machine-readable warning or error attached to a discovered DLC candidate.
/// </summary>
public sealed class DlcCatalogDiagnostic
{
    /// <summary>
    /// Gets the stable diagnostic code.
    /// </summary>
    public required string Code { get; init; }

    /// <summary>
    /// Gets the human-readable diagnostic message.
    /// </summary>
    public required string Message { get; init; }
}
