using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Result from AutoTaskGrain.GetContextAsync(). Carries the prompt row entity attrs
/// (prompt.Type, prompt.TargetRepositoryId), the actual resolved repo path (after
/// prompt.TargetRepositoryId override), the multi-vault metadata, AND the
/// ProjectsToScan list the orchestrator uses for MultiRepository iteration.
///
/// Vault fields are flat strings (not nested) for Orleans serialization simplicity. They
/// are populated when a WorkStructure is registered AND the prompt row's TargetType
/// resolves to a Vault-layer row. All vault fields are null when no vault layer applies
/// (vault tables not yet populated by ADO.NET coordinator, prompt row missing, or
/// prompt targets an in-repo layer like filesystem). Consumers fall through to legacy
/// repo-relative path resolution.
///
/// ProjectsToScan is populated ONLY when the prompt row's TargetType resolves to
/// PromptTarget(3) (MultiRepository) — empty list for other target kinds. The
/// orchestrator's MultiRepository fan-out iterates these instead of {ProjectPath}/*.
/// </summary>
#pragma warning disable CS0618
[GenerateSerializer]
[Alias("CalsaBex.Orleans.AutoTaskContextResult")]
public record AutoTaskContextResult
{
    /// <summary>ProjectId grain key echoed back for filesystem-driver flows.</summary>
    [Id(0)] public required ProjectId ProjectId { get; init; }
    /// <summary>Project display name.</summary>
    [Id(1)] public required string ProjectName { get; init; } = string.Empty;
    /// <summary>Project root path (where ClaudeSession starts).</summary>
    [Id(2)] public required string ProjectPath { get; init; } = string.Empty;
    /// <summary>Working directory for ClaudeSession subprocess.</summary>
    [Id(3)] public required string WorkingDirectory { get; init; } = string.Empty;
    /// <summary>
    /// Per-repo iteration list for MultiRepository prompts. Populated only when
    /// TargetType == Enum: PromptTarget(3). Each entry's Path is a resolved
    /// (non-null) filesystem path; Label is the per-repo run-record label
    /// (DirectoryInfo.Name). Empty when target isn't MultiRepository.
    /// </summary>
    [Id(4)] public List<AutoTaskProjectReference> ProjectsToScan { get; init; } = new();
    /// <summary>
    /// Resolved PromptTarget enum name (Parent/Arbitrary/Family/MultiRepository).
    /// Set unconditionally from prompts.TargetType. Null only if the prompt row's
    /// TargetType was missing or unknown (logged + defaulted to Parent).
    /// </summary>
    [Id(5)] public string? TargetType { get; init; }
    /// <summary>
    /// Resolved target repo path. Equals <see cref="ProjectPath"/> for the default
    /// Parent target; differs for Arbitrary/Family (path from TargetRepositoryId FK)
    /// and null for MultiRepository (the per-repo paths are in
    /// <see cref="ProjectsToScan"/>).
    /// </summary>
    [Id(6)] public string? ResolvedRepositoryPath { get; init; }
    /// <summary>Source vault's KTD HeroId. Populated when WorkStructure registered + TargetType resolves to a vault layer.</summary>
    [Id(7)] public string? VaultId { get; init; }
    /// <summary>Source vault's display name.</summary>
    [Id(8)] public string? VaultName { get; init; }
    /// <summary>Source vault type / layer name (e.g. "Prompts", "TaskGin", "yych-sh").</summary>
    [Id(9)] public string? VaultType { get; init; }
    /// <summary>Output vault's KTD HeroId. Falls back to source vault when ProjectSettings.OutputVaultId NULL.</summary>
    [Id(10)] public string? OutputVaultId { get; init; }
    /// <summary>Output vault's display name.</summary>
    [Id(11)] public string? OutputVaultName { get; init; }
    /// <summary>Output vault's type / layer name.</summary>
    [Id(12)] public string? OutputVaultType { get; init; }
    /// <summary>Output vault's local path on the coordinator (for SCP push destination resolution).</summary>
    [Id(13)] public string? OutputVaultPath { get; init; }
}
#pragma warning restore CS0618
