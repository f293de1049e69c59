/*
 * Orleans-serializable, system-wide configuration snapshot: the default executor type, model
 * catalogs and runtime statuses, VS Code server settings and runtime, the chat profile, and
 * game-driver debug settings. It also holds four string-keyed maps for agent CLI enablement, DLC
 * disable overrides, DLC program options and agent CLI icon overrides. Fields are identified by
 * their Id attributes, which do not follow declaration order.
 */
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.Models;
using CalsaBex.Orleans.State;
using Orleans;
using Volo.Abp.Data;
namespace CalsaBex.Orleans;
// State classes MUST use [GenerateSerializer] (NOT [GenerateCodeForDeclaringAssembly] for silos)
// See: TallaTia.Libs/.local/agents/design/orleans-grain-design.md Section 2.3
[GenerateSerializer]
[Alias("PCode.Orleans.State.SystemConfigurationState")]
public class SystemConfigurationState
{
    [Id(2)]
    public AIProviderType? ExecutorType { get; set; }

    [Id(5)]
    public OpenCodeModelCatalogSnapshot OpenCodeModelCatalog { get; set; }

    [Id(6)]
    public OpenCodeRuntimeStatusSnapshot OpenCodeRuntimeStatus { get; set; }

    [Id(7)]
    public ModelCatalogSystemSnapshot ModelCatalog { get; set; }

    [Id(8)]
    public VsCodeServerSettingsSnapshot VsCodeServerSettings { get; set; }

    [Id(9)]
    public VsCodeServerRuntimeSnapshot VsCodeServerRuntimeStatus { get; set; }

    [Id(10)]
    public ChatProfileState ChatProfile { get; set; }

    /// <summary>
    /// Keys in this map and the three below compare case-insensitively by ordinal rules, so "Foo"
    /// and "foo" address the same entry.
    /// </summary>
    [Id(3)]
    public Dictionary<string, bool> AgentCliEnablement { get; set; } = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

    [Id(15)]
    public Dictionary<string, DlcDisableOverrideSnapshot> DlcDisableOverrides { get; set; } = new Dictionary<string, DlcDisableOverrideSnapshot>(StringComparer.OrdinalIgnoreCase);

    [Id(16)]
    public Dictionary<string, DlcProgramOptionSnapshot> DlcProgramOptions { get; set; } = new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);

    [Id(17)]
    public Dictionary<string, AgentCliIconOverrideSnapshot> AgentCliIcons { get; set; } = new Dictionary<string, AgentCliIconOverrideSnapshot>(StringComparer.OrdinalIgnoreCase);

    [Id(18)]
    public QuavazoGameDriverDebugSettingsSnapshot QuavazoGameDriverDebugSettings { get; set; }

    [Id(19)]
    public OmniRouteRuntimeStatusSnapshot OmniRouteRuntimeStatus { get; set; }

    [Id(20)]
    public OmniRouteModelCatalogSnapshot OmniRouteModelCatalog { get; set; }
}
