namespace CalsaBex.Models.Hero;

/// <summary>
/// Hero equipment parameters the Claude Code CLI keeps (effort is a provider.settings value of the model).
/// </summary>
public static class ClaudeCodeOptions
{
    /// <summary>Agent (CLI) parameters stored as provider overrides: binary and permissionMode as top-level keys, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliParameterKeys = ["binary"];

    /// <summary>Model parameters stored as provider overrides: model as provider.model, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliModelParameterKeys = ["model", "effort"];

    /// <summary>Agent parameters that stay on the CLI equipment when model-only keys are removed from it.</summary>
    public static readonly IReadOnlyList<string> AdditionalCliParameterKeys = ["binary"];
}
