namespace CalsaBex.Models.Hero;

/// <summary>
/// Hero equipment parameters the GitHub Copilot CLI keeps (the settings it accepts under provider.settings).
/// </summary>
public static class CopilotOptions
{
    /// <summary>Agent (CLI) parameters stored as provider overrides: binary and permissionMode as top-level keys, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliParameterKeys = ["binary", "permissionMode", "mode", "noAskUser", "timeout"];

    /// <summary>Model parameters stored as provider overrides: model as provider.model, the rest under provider.settings (the Fusion tier too, which the Copilot provider reads from its settings).</summary>
    public static readonly IReadOnlyList<string> ManagedCliModelParameterKeys = ["model", "reasoningEffort", "reasoningSummary", "fusionTier"];
}
