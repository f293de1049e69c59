/*
 * Declares a serializable snapshot of a VS Code server runtime's state and the string-keyed grain
 * interface for reading and changing system configuration. Read methods are marked
 * AlwaysInterleave, so they can run while another call on the same grain is in progress; methods
 * without it run one at a time.
 */
using System.Text.Json.Serialization;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

/// <summary>
/// The alias, not the CLR type name, identifies this type when serialized, so renaming or moving
/// the class keeps existing data readable.
/// </summary>
[Alias("PCode.Orleans.VsCodeServerRuntimeSnapshot")]
[GenerateSerializer]
public sealed class VsCodeServerRuntimeSnapshot
{
    /// <summary>
    /// Id values set each field's serialized identity; changing or reusing one breaks reading
    /// previously serialized snapshots.
    /// </summary>
    [Id(0)]
    public bool Enabled { get; set; }

    [Id(1)]
    public string Status { get; set; } = string.Empty;

    [Id(2)]
    public string? RepositoryRoot { get; set; }

    [Id(3)]
    public string? RuntimePath { get; set; }

    [Id(4)]
    public string? NotReadyReason { get; set; }
}

public interface ISystemConfigurationGrain : IGrainWithStringKey
{
    [AlwaysInterleave]
    Task<string> GetEffectiveAILanguageAsync();
    [AlwaysInterleave]
    Task<ChatProfileState> GetChatProfileAsync();
    [AlwaysInterleave]
    Task<DlcDisableOverrideSnapshot?> GetDlcDisableOverrideAsync(string? dlcId);
    /// <summary>
    /// Without AlwaysInterleave, this write waits for any running non-interleaved call on the grain
    /// to finish.
    /// </summary>
    Task SetAgentCliEnabledAsync(string cliType, bool enabled);
    [AlwaysInterleave]
    Task<VsCodeServerRuntimeSnapshot> GetVsCodeServerRuntimeStatusAsync();
    [AlwaysInterleave]
    Task<ModelCatalogSystemSnapshot> GetModelCatalogAsync();
    [AlwaysInterleave]
    Task<OpenCodeModelCatalogSnapshot> GetOpenCodeModelCatalogAsync();
    Task SetOpenCodeModelCatalogAsync(OpenCodeModelCatalogSnapshot snapshot);
    [AlwaysInterleave]
    Task<IReadOnlyDictionary<string, DlcProgramOptionSnapshot>> GetDlcProgramOptionsAsync();
    [AlwaysInterleave]
    Task<DlcProgramOptionSnapshot?> GetDlcProgramOptionAsync(string? dlcId);
    Task SetDlcProgramOptionAsync(DlcProgramOptionSnapshot snapshot);
}
