/*
 * Defines the Orleans grain contract that reads and writes system-wide configuration and runtime
 * status, addressed by a string key, mostly as Get/Set pairs over snapshot types. Every getter is
 * marked AlwaysInterleave, so it may run while another call on the same activation is suspended at
 * an await; setters lack that mark and follow the grain's normal scheduling. Each method's Alias
 * gives it a wire identity apart from its C# name, so renaming a method keeps callers matched,
 * while editing an alias string does not.
 */
using Orleans;
using Orleans.Concurrency;
using CalsaBex.ClaudeHelper.AI.Providers;

namespace CalsaBex.Orleans;

/// <summary>
/// The alias fixes the interface's serialized name, which uses a PCode prefix rather than the
/// CalsaBex namespace.
/// </summary>
[Alias("PCode.Orleans.ISystemConfigurationGrain")]
public interface ISystemConfigurationGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// Read-only in this contract: no matching setter for the AI language is declared here, unlike
    /// most other settings.
    /// </summary>
    [Alias("GetEffectiveAILanguageAsync")]
    [AlwaysInterleave]
    Task<string> GetEffectiveAILanguageAsync();

    [Alias("GetAgentCliEnablementAsync")]
    [AlwaysInterleave]
    Task<IReadOnlyDictionary<string, bool>> GetAgentCliEnablementAsync();

    /// <summary>
    /// Updates one entry keyed by agentCliId, whereas the getter above returns the whole id-to-flag
    /// map at once.
    /// </summary>
    [Alias("SetAgentCliEnabledAsync")]
    Task SetAgentCliEnabledAsync(string agentCliId, bool isEnabled);

    [Alias("GetAgentCliIconsAsync")]
    [AlwaysInterleave]
    Task<IReadOnlyDictionary<string, AgentCliIconOverrideSnapshot>> GetAgentCliIconsAsync();

    /// <summary>
    /// Returns an AgentCliIconOverrideSnapshot, unlike most setters here, which return a bare Task.
    /// </summary>
    [Alias("SetAgentCliIconAsync")]
    Task<AgentCliIconOverrideSnapshot> SetAgentCliIconAsync(string agentCliId, AgentCliIconOverrideSnapshot snapshot);

    /// <summary>
    /// Clearing also yields a snapshot, so removal hands the caller a result value too.
    /// </summary>
    [Alias("ClearAgentCliIconAsync")]
    Task<AgentCliIconOverrideSnapshot> ClearAgentCliIconAsync(string agentCliId);

    [Alias("GetModelCatalogAsync")]
    [AlwaysInterleave]
    Task<ModelCatalogSystemSnapshot> GetModelCatalogAsync();

    [Alias("SetModelCatalogAsync")]
    Task SetModelCatalogAsync(ModelCatalogSystemSnapshot snapshot);

    [Alias("GetOpenCodeModelCatalogAsync")]
    [AlwaysInterleave]
    Task<OpenCodeModelCatalogSnapshot> GetOpenCodeModelCatalogAsync();

    [Alias("SetOpenCodeModelCatalogAsync")]
    Task SetOpenCodeModelCatalogAsync(OpenCodeModelCatalogSnapshot snapshot);

    [Alias("GetOpenCodeRuntimeStatusAsync")]
    [AlwaysInterleave]
    Task<OpenCodeRuntimeStatusSnapshot> GetOpenCodeRuntimeStatusAsync();

    [Alias("SetOpenCodeRuntimeStatusAsync")]
    Task SetOpenCodeRuntimeStatusAsync(OpenCodeRuntimeStatusSnapshot snapshot);

    [Alias("GetOmniRouteRuntimeStatusAsync")]
    [AlwaysInterleave]
    Task<OmniRouteRuntimeStatusSnapshot> GetOmniRouteRuntimeStatusAsync();

    [Alias("SetOmniRouteRuntimeStatusAsync")]
    Task SetOmniRouteRuntimeStatusAsync(OmniRouteRuntimeStatusSnapshot snapshot);

    [Alias("GetOmniRouteModelCatalogAsync")]
    [AlwaysInterleave]
    Task<OmniRouteModelCatalogSnapshot> GetOmniRouteModelCatalogAsync();

    [Alias("SetOmniRouteModelCatalogAsync")]
    Task SetOmniRouteModelCatalogAsync(OmniRouteModelCatalogSnapshot snapshot);

    [Alias("GetVsCodeServerSettingsAsync")]
    [AlwaysInterleave]
    Task<VsCodeServerSettingsSnapshot> GetVsCodeServerSettingsAsync();

    [Alias("SetVsCodeServerSettingsAsync")]
    Task SetVsCodeServerSettingsAsync(VsCodeServerSettingsSnapshot snapshot);

    [Alias("GetVsCodeServerRuntimeStatusAsync")]
    [AlwaysInterleave]
    Task<VsCodeServerRuntimeSnapshot> GetVsCodeServerRuntimeStatusAsync();

    [Alias("SetVsCodeServerRuntimeStatusAsync")]
    Task SetVsCodeServerRuntimeStatusAsync(VsCodeServerRuntimeSnapshot snapshot);

    [Alias("GetChatProfileAsync")]
    [AlwaysInterleave]
    Task<ChatProfileState> GetChatProfileAsync();

    [Alias("SetChatProfileAsync")]
    Task SetChatProfileAsync(ChatProfileState snapshot);

    [Alias("GetDlcProgramOptionsAsync")]
    [AlwaysInterleave]
    Task<IReadOnlyDictionary<string, DlcProgramOptionSnapshot>> GetDlcProgramOptionsAsync();

    /// <summary>
    /// Fetches a single DLC's options by dlcId; the plural getter above returns all of them keyed
    /// by string.
    /// </summary>
    [Alias("GetDlcProgramOptionAsync")]
    [AlwaysInterleave]
    Task<DlcProgramOptionSnapshot> GetDlcProgramOptionAsync(string dlcId);

    /// <summary>
    /// Takes only the snapshot, with no dlcId argument like the matching getter has.
    /// </summary>
    [Alias("SetDlcProgramOptionAsync")]
    Task SetDlcProgramOptionAsync(DlcProgramOptionSnapshot snapshot);

    [Alias("GetDlcDisableOverrideAsync")]
    [AlwaysInterleave]
    Task<DlcDisableOverrideSnapshot> GetDlcDisableOverrideAsync(string dlcId);

    [Alias("SetDlcDisableOverrideAsync")]
    Task SetDlcDisableOverrideAsync(DlcDisableOverrideSnapshot snapshot);

    [Alias("GetQuavazoGameDriverDebugSettingsAsync")]
    [AlwaysInterleave]
    Task<QuavazoGameDriverDebugSettingsSnapshot> GetQuavazoGameDriverDebugSettingsAsync();

    [Alias("SetQuavazoGameDriverDebugSettingsAsync")]
    Task SetQuavazoGameDriverDebugSettingsAsync(QuavazoGameDriverDebugSettingsSnapshot snapshot);
}
