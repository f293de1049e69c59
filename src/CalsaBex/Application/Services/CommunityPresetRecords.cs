namespace CalsaBex.Application.Services;

/// <summary>
/// What a preset package declares that the user should know before running it.
/// </summary>
public sealed record CommunityPresetRiskMetadata(
    bool DeclaresCommands,
    bool DeclaresSkills,
    bool DeclaresHooks,
    bool DeclaresCliRequirements);

/// <summary>
/// One installed community preset: where its folder sits (relative to the community root), where it came from and
/// the archive hash it was installed from.
/// </summary>
public sealed record CommunityPresetInstallationRecord(
    string PresetId,
    string? Namespace,
    string Version,
    string Publisher,
    string? SourceReference,
    string ArchiveSha256,
    DateTimeOffset InstalledAtUtc,
    string RelativeDirectory,
    bool Enabled,
    CommunityPresetRiskMetadata Risks,
    string? SourceId,
    string? Icon);

/// <summary>Install a preset from archive bytes; each Expected value, when given, must match the package.</summary>
public sealed record CommunityPresetInstallRequest(
    byte[] Archive,
    string? ExpectedPresetId = null,
    string? ExpectedVersion = null,
    string? ExpectedSha256 = null,
    string? Publisher = null,
    string? SourceReference = null);

/// <summary>Replace an installed preset; the update goes ahead only while the installed version is ExpectedCurrentVersion.</summary>
public sealed record CommunityPresetUpdateRequest(
    byte[] Archive,
    string ExpectedPresetId,
    string? ExpectedCurrentVersion,
    string? ExpectedVersion = null,
    string? ExpectedSha256 = null,
    string? Publisher = null,
    string? SourceReference = null);

public sealed record CommunityPresetOperationResult(
    bool Succeeded,
    string? PresetId,
    string? Error,
    CommunityPresetInstallationRecord? Record,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics)
{
    public static CommunityPresetOperationResult Failure(
        string? presetId,
        string? error,
        IReadOnlyList<PresetTaskPluginDiagnostic>? diagnostics = null)
        => new(false, presetId, error, null, diagnostics ?? Array.Empty<PresetTaskPluginDiagnostic>());
}

/// <summary>
/// An extracted archive: the folder holding the package and the SHA-256 of the archive bytes, or the reason it was refused.
/// </summary>
public sealed record CommunityPresetArchiveValidationResult(
    bool IsValid,
    string? Error,
    string PackageDirectory,
    string ArchiveSha256)
{
    public static CommunityPresetArchiveValidationResult Invalid(string error, string archiveSha256)
        => new(false, error, string.Empty, archiveSha256);
}

/// <summary>One row of the local CalreroTask management list (built-in, folder source, community or special).</summary>
public sealed record LocalCalreroTaskListItem(
    string PresetId,
    string DisplayName,
    string Version,
    string SourceKind,
    string InstallationKind,
    bool Enabled,
    bool IsRemovable,
    string Publisher,
    string? SourceReference,
    string? ArchiveSha256,
    DateTimeOffset? InstalledAtUtc,
    string RelativeDirectory,
    CommunityPresetRiskMetadata Risks,
    string Kind,
    bool IsSpecial,
    string? Description,
    string? SourceId,
    string? Icon);

public sealed record LocalCalreroTaskListResult(
    IReadOnlyList<LocalCalreroTaskListItem> Items,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

/// <summary>The outcome of reloading the preset catalog; Snapshot is null when it failed.</summary>
public sealed record PresetTaskCatalogRefreshResult(
    bool Succeeded,
    PresetTaskCatalogSnapshot? Snapshot,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

/// <summary>A preset folder checked on its own; Definition is set when IsValid.</summary>
public sealed record PresetTaskPackageValidationResult(
    bool IsValid,
    PresetTaskDefinition? Definition,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics)
{
    public static PresetTaskPackageValidationResult Invalid(PresetTaskPluginDiagnostic diagnostic) => new(false, null, [diagnostic]);
}
